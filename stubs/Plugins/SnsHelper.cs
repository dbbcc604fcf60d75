// Stand-in for the SnsHelper share plugin: nothing is posted; each platform logs what it would share.
using UnityEngine;

namespace SnsHelper
{
    public interface ISnsPlatform
    {
        void Twitter(Texture2D image, string text, string title);
        void Facebook(Texture2D image, string text, string title);
        void Line(Texture2D image, string text, string title);
    }

    public abstract class LoggingSnsPlatform : ISnsPlatform
    {
        public void Twitter(Texture2D image, string text, string title) { Share("Twitter", image, text, title); }
        public void Facebook(Texture2D image, string text, string title) { Share("Facebook", image, text, title); }
        public void Line(Texture2D image, string text, string title) { Share("LINE", image, text, title); }
        void Share(string service, Texture2D image, string text, string title)
        {
            Debug.Log("[SNS " + GetType().Name + "] " + service + ": " + text + (string.IsNullOrEmpty(title) ? "" : " (" + title + ")") + (image ? " +image" : ""));
        }
    }

    /// <summary>The device's share sheet; there is none here.</summary>
    public class Android : LoggingSnsPlatform { }
    /// <summary>The editor's stand-in (the game picks it when Application.isEditor).</summary>
    public class Stub : LoggingSnsPlatform { }
}
