/*
 * Immutable description of a monster kind, built from a dictionary of raw data by the nested
 * Converter. Convert reads the fixed keys id, name, max_level, basecost1, basecost2, party_ability
 * and otomo_ability through the shared MyValueConverterProvider and a TalentTypeConverter, then
 * passes them to the constructor. Only user_info may be absent. Conversion runs one way:
 * ConvertBack throws.
 */
using System.Collections.Generic;

public class MonsterType : IIdedObject
{
  private string id;
  private string name;
  private int maxLevel;
  /// <summary>
  /// Filled from basecost1 by the Converter; costB comes from basecost2.
  /// </summary>
  private double costA;
  private double costB;
  private ITalentType partyAbility;
  private ITalentType otomoAbility;
  private Dictionary<string, object> userInfo;

  public MonsterType(string id, string name, int maxLevel, double costA, double costB, ITalentType partyAbility, ITalentType otomoAbility, Dictionary<string, object> userInfo)
  {
    this.id = id;
    this.name = name;
    this.maxLevel = maxLevel;
    this.costA = costA;
    this.costB = costB;
    this.partyAbility = partyAbility;
    this.otomoAbility = otomoAbility;
    this.userInfo = userInfo;
  }

  public string Id
  {
    get { return id; }
  }

  public string Name
  {
    get { return name; }
  }

  public int MaxLevel
  {
    get { return maxLevel; }
  }

  public double CostA
  {
    get { return costA; }
  }

  public double CostB
  {
    get { return costB; }
  }

  public ITalentType PartyAbility
  {
    get { return partyAbility; }
  }

  public ITalentType OtomoAbility
  {
    get { return otomoAbility; }
  }

  public Dictionary<string, object> UserInfo
  {
    get { return userInfo; }
  }

  public class Converter : IValueConverter<object, MonsterType>
  {
    /// <summary>
    /// Throws if value is not a Dictionary&lt;string, object&gt; or if any required key is missing,
    /// through the cast and the dictionary indexer.
    /// </summary>
    public MonsterType Convert(object value)
    {
      // One talent converter is created per call and used for both ability fields.
      TalentTypeConverter talentTypeConverter = new TalentTypeConverter();
      Dictionary<string, object> source = (Dictionary<string, object>)value;
      string id = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(source["id"]);
      string name = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(source["name"]);
      int maxLevel = MyValueConverterProvider.Default.GetConverter<object, int>().Convert(source["max_level"]);
      double costA = MyValueConverterProvider.Default.GetConverter<object, double>().Convert(source["basecost1"]);
      double costB = MyValueConverterProvider.Default.GetConverter<object, double>().Convert(source["basecost2"]);
      ITalentType partyAbility = talentTypeConverter.Convert(source["party_ability"]);
      ITalentType otomoAbility = talentTypeConverter.Convert(source["otomo_ability"]);
      // user_info is the only optional key; when it is absent, a new empty dictionary is supplied
      // in its place.
      Dictionary<string, object> userInfo = (Dictionary<string, object>)source.GetValueOrDefaultLazy<string, object>("user_info", () => new Dictionary<string, object>());

      return new MonsterType(id, name, maxLevel, costA, costB, partyAbility, otomoAbility, userInfo);
    }

    public object ConvertBack(MonsterType value)
    {
      throw new System.NotSupportedException();
    }
  }
}
