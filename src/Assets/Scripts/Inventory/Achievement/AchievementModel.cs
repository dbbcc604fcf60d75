/*
 * Holds the reactive state of one achievement over its source dictionary. The completed flag is
 * bound to the "completed" key, and display and unlock state come from the type's conditions
 * evaluated against the game services. CompleteState is derived from completed and unlocked.
 * CompleteCommand can run only while the state is Available, and it calls ForceComplete, which
 * applies the reward and marks the achievement completed. Every derived property and subscription
 * is added to Disposables, so they are released together.
 */
using System;
using System.Collections.Generic;
using UniRx;

public class AchievementModel : InventoryItem<AchievementType>
{
    /// <summary>
    /// Converts saved dictionaries into models by resolving the "id" entry through the type
    /// provider; ConvertBack hands back the model's Source dictionary.
    /// </summary>
    public class Converter : IValueConverter<object, AchievementModel>
    {
        private IIdedObjectProvider<AchievementType> achievementTypeProvider;
        private IServiceProvider gameServices;
        public Converter(IIdedObjectProvider<AchievementType> achievementTypeProvider, IServiceProvider gameServices)
        {
            this.achievementTypeProvider = achievementTypeProvider;
            this.gameServices = gameServices;
        }

        public AchievementModel Convert (object value)
        {
            var dic = (Dictionary<string, object>)value;
            var id = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(dic["id"]);
            return new AchievementModel(this.achievementTypeProvider.Get(id), dic, this.gameServices);
        }

        public object ConvertBack (AchievementModel value)
        {
            return value.Source;
        }
    }

    /// <summary>
    /// Used for types with no saved entry. The source holds only the id, so completed starts as
    /// false.
    /// </summary>
    public AchievementModel(AchievementType achievementType, IServiceProvider gameServices)
        : this(achievementType, DefaultSource(achievementType.Id), gameServices)
    {

    }

    public AchievementModel(AchievementType achievementType, Dictionary<string, object> source, IServiceProvider gameServices)
        : base(achievementType, source)
    {
        // A missing "completed" key reads as false.
        this.isCompleted = this.Source.ValueAsReactiveProperty("completed", false)
            .SelectReactiveProperty<object, bool>(MyValueConverterProvider.Default);

        this.isDisplayable = this.ItemType.DisplayCondition.IsSatisfiedReactive(gameServices).AddTo(this.Disposables);

        this.isUnlocked = this.ItemType.UnlockCondition.IsSatisfiedReactive(gameServices).AddTo(this.Disposables);

        this.completeState = Observable.CombineLatest(this.isCompleted, this.isUnlocked, (completed, unlocked) =>
            {
                // Completed takes precedence over unlocked. Completed false with unlocked true
                // gives Available, and both false gives Locked.
                return completed ? AchievementCompleteState.Completed : unlocked ? AchievementCompleteState.Available : AchievementCompleteState.Locked;
            }).ToReadOnlyReactivePropertySafe().AddTo(this.Disposables);

        // The command starts unexecutable and becomes executable only while the state is
        // Available.
        this.completeCommand = this.completeState.Select(x => x == AchievementCompleteState.Available).ToReactiveCommand(false).AddTo(this.Disposables);
        this.completeCommand.Subscribe(_ =>
            {
                this.ForceComplete();
            }).AddTo(this.Disposables);

        // True only while the achievement may be shown and is not completed; once completed it
        // turns false even if still displayable.
        this.isDisplayableAndIncomplete = Observable.CombineLatest(this.isDisplayable, this.completeState, (displayable, state) =>
            {
                return displayable && state != AchievementCompleteState.Completed;
            }).ToReadOnlyReactivePropertySafe().AddTo(this.Disposables);
    }

    private IReactiveProperty<bool> isCompleted;
    private IReadOnlyReactiveProperty<bool> isDisplayable;
    private IReadOnlyReactiveProperty<bool> isUnlocked;
    private IReadOnlyReactiveProperty<AchievementCompleteState> completeState;
    private ReactiveCommand completeCommand;
    private IReadOnlyReactiveProperty<bool> isDisplayableAndIncomplete;

    public IReadOnlyReactiveProperty<bool> IsCompleted
    {
        get { return this.isCompleted; }
    }

    public IReadOnlyReactiveProperty<bool> IsDisplayable
    {
        get { return this.isDisplayable; }
    }

    public IReadOnlyReactiveProperty<bool> IsUnlocked
    {
        get { return this.isUnlocked; }
    }

    public IReadOnlyReactiveProperty<AchievementCompleteState> CompleteState
    {
        get { return this.completeState; }
    }

    public ReactiveCommand CompleteCommand
    {
        get { return this.completeCommand; }
    }

    public IReadOnlyReactiveProperty<bool> IsDisplayableAndIncomplete
    {
        get { return this.isDisplayableAndIncomplete; }
    }

    public void ForceComplete()
    {
        // This guard ensures the reward is applied at most once. If Apply throws, the flag stays
        // false and a later call tries again.
        if (this.isCompleted.Value)
        {
            return;
        }
        this.ItemType.Reward.Apply();
        this.isCompleted.Value = true;
    }

    static Dictionary<string, object> DefaultSource(string id)
    {
        var dic = new Dictionary<string, object>();
        dic.Add("id", id);
        return dic;
    }
}
