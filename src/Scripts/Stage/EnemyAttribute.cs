/// <summary>
/// Enemy attribute categories, with a helper that maps data strings to them. Only the exact
/// lowercase names match; any other string, including null or a capitalised name, yields Unknown.
/// </summary>
public enum EnemyAttribute
{
	/// <summary>自然、光属性</summary>
	Nature,
	/// <summary>悪魔、理不尽属性</summary>
	Demon,
	/// <summary>素材、土属性</summary>
	Material,
	/// <summary>獣、風属性</summary>
	Beast,
	/// <summary>龍、龍属性</summary>
	Dragon,
	/// <summary>＊不明</summary>
	Unknown
}

public static class EnemyAttributeHelper
{
	public static EnemyAttribute FromString(string s)
	{
		switch (s)
		{
			case "nature":
				return EnemyAttribute.Nature;
			case "demon":
				return EnemyAttribute.Demon;
			case "material":
				return EnemyAttribute.Material;
			case "beast":
				return EnemyAttribute.Beast;
			case "dragon":
				return EnemyAttribute.Dragon;
			// For example, "Nature" or "dragons" reach this branch and become Unknown.
			default:
				return EnemyAttribute.Unknown;
		}
	}
}
