/*
 * Models a perk that is bought with diamonds and consumed to fire a skill. Its stored state lives
 * in the Source dictionary, which holds id and count, and ConvertBack returns that dictionary for
 * saving. Initialize wires the reactive chains: cost from the type's formula, BuyState from skill
 * slot and wallet, ConsumeState from count and slot. Each command can execute only while its state
 * is Available. Buying adds one to count after a successful spend; consuming hands the slot a
 * context that removes one when activation reports OnNext.
 */
using UnityEngine;
using System;
using UniRx;
using System.Collections.Generic;

public enum PerkBuyState
{
  Unknown,
  NotEnoughDiamonds,
  Available,
  CooldownRemaining,
  Activating,
  Unavailable,
}

public enum PerkConsumeState
{
  Unknown,
  ZeroCount,
  Available,
  CooldownRemaining,
  Activating,
  Unavailable,
}

public class PerkModel : InventoryItem<PerkType>
{
  private ReadOnlyReactiveProperty<Diamond> cost;
  /// <summary>
  /// Read from the count entry of Source through the shared converters.
  /// </summary>
  private IReactiveProperty<int> count;
  private SkillSlot skillSlot;
  private ReadOnlyReactiveProperty<PerkBuyState> buyState;
  private ReactiveCommand buyCommand;
  private ReadOnlyReactiveProperty<PerkConsumeState> consumeState;
  private ReactiveCommand<IPerkConsumeContext> consumeCommand;
  private PerkCreationContext context;

  /// <summary>
  /// Starts from a new source dictionary holding only id and count.
  /// </summary>
  public PerkModel(PerkType perkType, int count, PerkCreationContext context)
    : this(perkType, context, DefaultSource(perkType.Id, count))
  {
  }

  public PerkModel(PerkType perkType, PerkCreationContext context, Dictionary<string, object> source)
    : base(perkType, source)
  {
    this.context = context;
    Initialize();
  }

  public IReadOnlyReactiveProperty<Diamond> Cost
  {
    get { return cost; }
  }

  public IReactiveProperty<int> Count
  {
    get { return count; }
  }

  public SkillSlot SkillSlot
  {
    get { return skillSlot; }
  }

  public IReadOnlyReactiveProperty<PerkBuyState> BuyState
  {
    get { return buyState; }
  }

  public ReactiveCommand BuyCommand
  {
    get { return buyCommand; }
  }

  public IReadOnlyReactiveProperty<PerkConsumeState> ConsumeState
  {
    get { return consumeState; }
  }

  public ReactiveCommand<IPerkConsumeContext> ConsumeCommand
  {
    get { return consumeCommand; }
  }

  public class Converter : IValueConverter<object, PerkModel>
  {
    private IIdedObjectProvider<PerkType> perkTypeProvider;
    private PerkCreationContext context;

    public Converter(IIdedObjectProvider<PerkType> perkTypeProvider, PerkCreationContext context)
    {
      this.perkTypeProvider = perkTypeProvider;
      this.context = context;
    }

    public PerkModel Convert(object value)
    {
      var source = (Dictionary<string, object>)value;
      var id = MyValueConverterProvider.Default.GetConverter<object, string>().Convert(source["id"]);

      // The type is looked up by the stored id; the whole source dictionary becomes the model's
      // Source.
      return new PerkModel(perkTypeProvider.Get(id), context, source);
    }

    public object ConvertBack(PerkModel value)
    {
      return value.Source;
    }
  }

  /// <summary>
  /// Bridges a consume request to the skill slot: it offers an optional receipt and relays
  /// activation results to the caller's context.
  /// </summary>
  class ConsumeActivateContext : IServiceProvider, IObserver<Unit>, ISkillSlotActivateContext
  {
    private PerkModel parent;
    private IPerkConsumeContext context;

    public ConsumeActivateContext(PerkModel parent, IPerkConsumeContext context)
    {
      this.parent = parent;
      this.context = context;
    }

    public object GetService(Type type)
    {
      // Serves only IReceiptProvider, and only when the caller supplied a receipt; any other
      // request gets null.
      if(type == typeof(IReceiptProvider) && context.Receipt != null)
        return new ReceiptContainer(context.Receipt);
      return null;
    }

    public void OnNext(Unit _)
    {
      // Count drops only when the slot calls OnNext, not when the command fires.
      parent.count.Value--;
      context.OnNext(Unit.Default);
    }

    public void OnError(Exception e)
    {
      context.OnError(e);
    }

    public void OnCompleted()
    {
      context.OnCompleted();
    }

    private class ReceiptContainer : IReceiptProvider
    {
      private string receipt;
      public ReceiptContainer(string receipt)
      {
        this.receipt = receipt;
      }

      public string Receipt
      {
        get { return receipt; }
      }
    }
  }

  private static Dictionary<string, object> DefaultSource(string id, int count)
  {
    var source = new Dictionary<string, object>();
    source.Add("id", id);
    source.Add("count", count);
    return source;
  }

  private void Initialize()
  {
    // Formula output is rounded to whole diamonds; Math.Round rounds midpoints to even, so 12.5
    // becomes 12.
    cost = ItemType.Cost.CreateInstance(EmptyServiceProvider.Default)
      .Select(x => Diamond.CreateVirtualDiamonds((int)Math.Round(x, 0)))
      .ToReadOnlyReactivePropertySafe()
      .AddTo(Disposables);
    count = Source.ValueAsReactiveProperty<string, object>("count", 0)
      .SelectReactiveProperty<object, int>(MyValueConverterProvider.Default);
    var skill = ItemType.Skill.CreateInstance(context.GameServices);
    skillSlot = new SkillSlot(context.Ticks, skill).AddTo(Disposables);
    var spendableDiamondProperty = context.DiamondWallet.CanSpendReactive(cost).AddTo(Disposables);
    // Slot states take precedence: Activating, CooldownRemaining and Unavailable are reported
    // whatever the balance, and only otherwise does the wallet decide between Available and
    // NotEnoughDiamonds.
    buyState = skillSlot.ActivateState.CombineLatest(spendableDiamondProperty, (slotState, spendable) => {
      switch(slotState)
      {
        case SkillSlotActivateState.Activating:
          return PerkBuyState.Activating;
        case SkillSlotActivateState.CooldownRemaining:
          return PerkBuyState.CooldownRemaining;
        case SkillSlotActivateState.Unavailable:
          return PerkBuyState.Unavailable;
        default:
          if(spendable)
            return PerkBuyState.Available;
          else
            return PerkBuyState.NotEnoughDiamonds;
      }
    }).ToReadOnlyReactivePropertySafe().AddTo(Disposables);
    // CanExecute follows BuyState, so Execute does nothing unless the state is Available.
    buyCommand = buyState.Select(state => state == PerkBuyState.Available).ToReactiveCommand().AddTo(Disposables);
    buyCommand.Subscribe(_ => {
      // Count rises only when Spend returns true.
      var spent = context.DiamondWallet.Spend(cost.Value, null, false);
      if(spent)
        count.Value++;
    }).AddTo(Disposables);
    consumeState = count.CombineLatest(SkillSlot.ActivateState, (cnt, slotState) => {
      // A zero or negative count takes precedence over every slot state.
      if(cnt <= 0)
        return PerkConsumeState.ZeroCount;
      switch(slotState)
      {
        case SkillSlotActivateState.Available:
          return PerkConsumeState.Available;
        case SkillSlotActivateState.Activating:
          return PerkConsumeState.Activating;
        case SkillSlotActivateState.CooldownRemaining:
          return PerkConsumeState.CooldownRemaining;
        case SkillSlotActivateState.Unavailable:
          return PerkConsumeState.Unavailable;
      }
      // Reached only for slot states not listed in the switch.
      return PerkConsumeState.Unknown;
    }).ToReadOnlyReactivePropertySafe().AddTo(Disposables);
    consumeCommand = consumeState.Select(state => state == PerkConsumeState.Available).ToReactiveCommand<IPerkConsumeContext>().AddTo(Disposables);
    consumeCommand.Subscribe(ctx =>
    {
      // Lowering count is left to ConsumeActivateContext.OnNext, called back by the slot.
      var started = SkillSlot.ActivateCommand.Execute(new ConsumeActivateContext(this, ctx));
    }).AddTo(Disposables);
  }
}
