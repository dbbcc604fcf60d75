/// <summary>
/// Immutable record of one hatch: the egg type's id, the baby monster id, and the mana granted (set
/// only when the baby was a duplicate).
/// </summary>
public class EggHatchEvent
{
	private string eggId;

	private string babyId;

	private int? mana;

	public string EggId
	{
		get { return this.eggId; }
	}

	public string BabyId
	{
		get { return this.babyId; }
	}

	public int? Mana
	{
		get { return this.mana; }
	}

	public EggHatchEvent(string eggId, string babyId, int? mana)
	{
		this.eggId = eggId;
		this.babyId = babyId;
		this.mana = mana;
	}
}
