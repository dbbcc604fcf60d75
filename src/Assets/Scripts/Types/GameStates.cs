/// <summary>
/// State enums, one per action or item the game offers, and id and type enums for skills, hero
/// views, hero jobs, battle targets and footer buttons.
/// </summary>
public enum HeroState { Owned, Locked, NotEnoughMoneyToBuy, CanBuy }
public enum HeroLevelUpState { MaxLevel, Available, NotEnoughGold }
public enum HeroFirstAidState { HeroAlive, Available, NotEnoughDiamonds }
public enum MonsterLevelUpState { MaxLevel, NotEnoughMana, Available }
public enum MonsterPairState { Asleep, Paired, Available }
public enum WeaponLevelUpState { MaxLevel, NotEnoughRune, Available }
public enum WeaponGachaPlayState { Available, NotEnoughDiamonds }
public enum WeaponAttachState { Attached, Available }
public enum AchievementCompleteState { Completed, Available, Locked }
public enum MyProductBuyState { StoreNotInitialized, Buying, NotAvailable, Available }
public enum PrestigeActivateState { Activating, CooldownRemaining, NotEnoughMainHeroLevel, NoMana, Available, Unknown }
public enum ContinuePayActivateState { MainHeroAlive, NotEnoughDiamonds, Available }
public enum ContinueFreeActivateState { MainHeroAlive, Available }
/// <summary>Running is the same state as Activating: a skill instance is alive.</summary>
public enum SkillSlotActivateState { Activating, CooldownRemaining, Available, Unavailable, Running = Activating }
public enum SkillId { GlareBloom, DeadlyChop, SongOfSpirits, CureEtoile, RagingPower, GoldSteel }
/// <summary>
/// ViewHeroId has the same names in the same order as HeroJobType, so a cast between them maps each
/// name to itself: Main is 1 in both.
/// </summary>
public enum ViewHeroId { None, Main, Mage, Axeman, Archer, Healer, Monk, Thief }
/// <summary>Remove is None: the monster views send None to unpair, the presenter tests Remove.</summary>
public enum HeroJobType { None, Main, Mage, Axeman, Archer, Healer, Monk, Thief, Remove = None }
public enum BattleTargetType { Normal, TapSprint }
public enum FooterButtonType { None, Heroes, Monsters, Weapons, Perks, Achievements, Events }
