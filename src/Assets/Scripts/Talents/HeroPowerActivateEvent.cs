/// <summary>
/// Event message carrying the hero whose power was just activated.
/// </summary>
public class HeroPowerActivateEvent
{
    private HeroModel hero;

    public HeroPowerActivateEvent(HeroModel hero)
    {
        this.hero = hero;
    }
    
    public HeroModel Hero
    {
        get { return this.hero; }
    }
}
