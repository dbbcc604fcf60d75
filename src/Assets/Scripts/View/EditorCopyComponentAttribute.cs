using System;

/// <summary>Marks a field whose component the editor tools copy along with the presenter.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class EditorCopyComponentAttribute : Attribute
{
}
