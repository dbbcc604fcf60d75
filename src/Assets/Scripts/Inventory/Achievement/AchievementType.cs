/*
 * Immutable definition of an achievement: id, name, display and unlock conditions, reward, hidden
 * flag and extra user info. The Converter builds it from a dictionary and cannot convert back. The
 * keys "id", "name", "display_condition", "unlock_condition", "reward" and "user_info" are read by
 * indexer, so a missing one throws KeyNotFoundException. "hidden" is optional and defaults to
 * false.
 */
using System;
using System.Collections.Generic;
using MiniJSON;

public class AchievementType : IIdedObject
{
    public class Converter : IValueConverter<object, AchievementType>
    {
        private IServiceProvider services;
        
        public Converter(IServiceProvider services)
        {
            this.services = services;
        }

        public AchievementType Convert(object value)
        {
            var dic = (Dictionary<string, object>)value;
            var id = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(dic["id"]);
            var name = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(dic["name"]);
            var displayCondition = MyValueConverterProvider.Default.GetConverter<object, ICondition>().Convert(dic["display_condition"]);
            var unlockCondition = MyValueConverterProvider.Default.GetConverter<object, ICondition>().Convert(dic["unlock_condition"]);
            // A reward converter is built on each call, using the services passed to this
            // converter.
            var rewardConverter = new RewardConverter(this.services);
            var reward = rewardConverter.Convert(dic["reward"]);
            var hidden = MyValueConverterProvider.Default.GetConverter<object, bool>().Convert(dic.GetValueOrDefault("hidden", false));
            // A null value yields null user info; a value that is not a string-keyed dictionary
            // throws InvalidCastException.
            var userInfo = (Dictionary<string, object>)dic["user_info"];

            return new AchievementType(id, name, displayCondition, unlockCondition, reward, hidden, userInfo);
        }

        public object ConvertBack(AchievementType value)
        {
            // Definitions are read-only data, so converting back is rejected.
            throw new NotSupportedException();
        }
    }

    public AchievementType(string id, string name, ICondition displayCondition, ICondition unlockCondition, IReward reward, bool hidden, Dictionary<string, object> userInfo)
    {
        this.id = id;
        this.name = name;
        this.displayCondition = displayCondition;
        this.unlockCondition = unlockCondition;
        this.reward = reward;
        this.hidden = hidden;
        this.userInfo = userInfo;
    }

    private string id;
    private string name;
    private ICondition displayCondition;
    private ICondition unlockCondition;
    private IReward reward;
    private bool hidden;
    /// <summary>
    /// The dictionary passed in is kept by reference, so changes made through UserInfo are seen by
    /// every holder of that dictionary.
    /// </summary>
    private Dictionary<string, object> userInfo;

    public string Id
    {
        get { return this.id; }
    }

    public string Name
    {
        get { return this.name; }
    }

    public ICondition DisplayCondition
    {
        get { return this.displayCondition; }
    }

    public ICondition UnlockCondition
    {
        get { return this.unlockCondition; }
    }

    public IReward Reward
    {
        get { return this.reward; }
    }

    public bool Hidden
    {
        get { return this.hidden; }
    }

    public Dictionary<string, object> UserInfo
    {
        get { return this.userInfo; }
    }

}
