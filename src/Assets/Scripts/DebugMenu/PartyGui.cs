/*
 * IMGUI panel that takes the place of a PartyView in the debug menu: it keeps the hero rows handed
 * over by SetList, ChangeModel and AddModel and draws them whenever Draw is called from an OnGUI
 * pass. Presses that belong to game logic are forwarded through lazily created UniRx subjects:
 * leveling, adding a hero, reviving and opening prestige. The HP tab's debug buttons instead write
 * straight into the HeroModel objects found by id in the GameModel. Start sets that GameModel
 * asynchronously, and only the HP tab dereferences it, so it must have arrived before that tab is
 * used.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UniRx;
using UnityEngine;


public class PartyGui : PartyView
{
    GameModelContainer gameModelContainer;
    GameModel gameModel;
    bool visible;
    List<PartyListModel> list = new List<PartyListModel>();

    /// <summary>
    /// Exposes the live backing list, not a copy, so outside edits change what Draw renders.
    /// </summary>
    public IList<PartyListModel> List
    {
        get { return list; }
    }

    /// <summary>
    /// Each subject exists only after its Observe* method is first called, and clicks before that
    /// are dropped. click is shared by the +1 level button and the locked-hero Add button, so one
    /// stream carries both presses.
    /// </summary>
    Subject<PartyListModel> click;
    Subject<PartyListModel> click10;
    Subject<PartyListModel> click100;
    Subject<PartyListModel> reviveClick;
    Subject<Unit> closeClick;
    Subject<Unit> prestigeClick;

    public override void Show()
    {
        visible = true;
    }

    public override void Hide()
    {
        visible = false;
    }

    public override void SetHeader( string gold, string title )
    {

    }
    public override void SetHeader( ScrollHeaderType headerType, string num, string name )
    {
        throw new NotSupportedException();
    }
    public override void SetList( PartyListModel[] models )
    {
        list.Clear();
        list.AddRange( models );
    }

    public override void ChangeModel( int index, PartyListModel model )
    {
        list[index] = model;
    }
    /// <summary>
    /// Returns no index, unlike MonsterGui.AddModel; the new row sits at List.Count - 1.
    /// </summary>
    public override void AddModel(PartyListModel model)
    {
        list.Add(model);
    }

    public override IObservable<Unit> ObserveCloseClick()
    {
        return closeClick?? (closeClick = new Subject<Unit>().AddTo(gameObject));
    }
    public override IObservable<PartyListModel> ObserveClick()
    {
        return click ?? (click = new Subject<PartyListModel>().AddTo(gameObject));
    }

    public override IObservable<PartyListModel> ObserveTenClick()
    {
        return click10 ?? (click10 = new Subject<PartyListModel>().AddTo(gameObject));
    }

    public override IObservable<PartyListModel> ObserveHundredClick()
    {
        return click100 ?? (click100 = new Subject<PartyListModel>().AddTo(gameObject));
    }

    public override IObservable<PartyListModel> ObserveReviveClick()
    {
        return reviveClick ?? (reviveClick = new Subject<PartyListModel>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObservePrestigeClick()
    {
        return prestigeClick ?? (prestigeClick = new Subject<Unit>().AddTo(gameObject));
    }

    /// <summary>
    /// Tab labels: index 0 shows damage and level buttons, and index 1 shows health controls.
    /// </summary>
    string[] options = new[] { "レベル", "HP" };
    int currentOption;

    public void Draw()
    {
        if( !visible )
        {
            return;
        }

        // Drawn on every tab. It only signals the subscriber and does not switch screens itself.
        if( GUILayout.Button("転生画面へ") )
        {
            if (this.prestigeClick != null)
            {
                this.prestigeClick.OnNext(Unit.Default);
            }
        }

        currentOption = GUILayout.SelectionGrid(currentOption, options, options.Length, "Toggle");

        // On the HP tab, the bulk buttons act on every hero whose id resolves in the inventory.
        if (currentOption == 1)
        {
            using (GuiScope.Horizontal())
            {
                // Each bulk button writes Current directly. "200%" calls Health.RestoreToFull,
                // "100%" sets Max / 2, "50%" sets Max / 4 and "0%" sets 0. With Max 400, the
                // middle two give 200 and 100.
                if (GUILayout.Button("200%"))
                {
                    foreach (var hero in ToModels(list))
                    {
                        Health.RestoreToFull(hero.Health);
                    }
                }

                if (GUILayout.Button("100%"))
                {
                    foreach (var hero in ToModels(list))
                    {
                        hero.Health.Current.Value = hero.Health.Max.Value / 2;
                    }
                }
                if (GUILayout.Button("50%"))
                {
                    foreach (var hero in ToModels(list))
                    {
                        hero.Health.Current.Value = hero.Health.Max.Value / 4;
                    }
                }
                if (GUILayout.Button("0%"))
                {
                    foreach (var hero in ToModels(list))
                    {
                        hero.Health.Current.Value = 0;
                    }
                }
            }
            // Sets every resolvable hero's respawn cooldown to one minute, dead or not.
            if (GUILayout.Button("残り時間を1分にする"))
            {
                foreach (var hero in ToModels(list))
                {
                    hero.RespawnCooldownRemaining.Value = TimeSpan.FromMinutes(1);
                }
            }
        }

        // ToArray takes a snapshot because a click subscriber runs synchronously inside OnNext and
        // may call SetList, AddModel or ChangeModel. Any of these would invalidate a List<T>
        // enumerator mid-loop.
        foreach (var item in list.ToArray())
        {
            DrawHero(item, currentOption );
        }
    }

    void Start()
    {
        // gameModel stays null until this subscription delivers a model.
        gameModelContainer = GameModelContainer.FindWithTag();
        gameModelContainer.Model.TakeNotNullOne().Subscribe(x => gameModel = x).AddTo(gameObject);
    }


    void DrawHero( PartyListModel item, int optionIndex )
    {
        // Locked heroes show only an Add button that costs gold and is gated by enable_one.
        // Unlocked heroes get the tabbed row.
        if (!item.isLocked)
        {
            using (GuiScope.Horizontal())
            {
                GUILayout.Label(item.name);

                if (optionIndex == 0)
                {
                    GUILayout.Label(string.Format("DMG {0}", item.attack));
                    DrawLevel(item);
                }
                else if( optionIndex == 1 )
                {
                    // DrawHealth reads the HeroModel by id. The 0% button writes Current directly
                    // instead of going through a subject.
                    DrawHealth( item.id );
                    if (GUILayout.Button("0%"))
                    {
                        ModelById(item.id).Health.Current.Value = 0;
                    }
                    // The revive button and the respawn timer share the reviveEnabled scope, so
                    // the timer label greys out along with the button.
                    using (GuiScope.Enabled(item.reviveEnabled))
                    {
                        if (GUILayout.Button(string.Format("蘇生 (D{0})", item.reviveCost)))
                        {
                            if (this.reviveClick != null)
                            {
                                this.reviveClick.OnNext(item);
                            }
                        }
                        if (item.isDead)
                        {
                            GUILayout.Label(item.timeToRespawn);
                        }
                    }
                }
            }
        }
        else
        {
            using (GuiScope.Enabled(item.enable_one))
            {
                if (GUILayout.Button(string.Format("Add {0} (G{1})", item.name, item.cost_one)))
                {
                    if (click != null)
                    {
                        click.OnNext(item);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Three buttons for +1, +10 and +100 levels, each with its own enable flag and cost, feed
    /// three separate subjects.
    /// </summary>
    void DrawLevel(PartyListModel item)
    {
        GUILayout.Label(string.Format("Lv.{0}", item.level));
        using (GuiScope.Enabled(item.enable_one))
        {
            if (GUILayout.Button(string.Format("+1\n(G{0})", item.cost_one)))
            {
                if (click != null)
                {
                    click.OnNext(item);
                }
            }
        }
        using (GuiScope.Enabled(item.enable_ten))
        {
            if (GUILayout.Button(string.Format("+10\n(G{0})", item.cost_ten)))
            {
                if (click10 != null)
                {
                    click10.OnNext(item);
                }
            }
        }
        using (GuiScope.Enabled(item.enable_hundred))
        {
            if (GUILayout.Button(string.Format("+100\n(G{0})", item.cost_hundred)))
            {
                if (click100 != null)
                {
                    click100.OnNext(item);
                }
            }
        }
    }

    void DrawHealth(string heroId)
    {
        HeroModel hero = ModelById(heroId);
        // Shows Current/Max as they stand at this draw pass.
        GUILayout.Label(string.Format("{0}/{1}", hero.Health.Current.Value, hero.Health.Max.Value));
    }

    /// <summary>
    /// Rows whose id yields no hero are dropped, so the bulk HP buttons skip them.
    /// </summary>
    IEnumerable<HeroModel> ToModels(List<PartyListModel> list)
    {
        return list.Select(x => ModelById(x.id)).Where(x => x != null);
    }


    HeroModel ModelById(string id)
    {
        // The IDictionary cast allows GetValueOrDefault, which yields null for an absent id
        // instead of throwing; ToModels filters on that null.
        return ((IDictionary<string, HeroModel>)gameModel.HeroInventory.ItemsForIds).GetValueOrDefault(id);
    }
}
