/*
 * Debug-menu IMGUI widgets: a corner button that jumps to the DebugMenu scene, and a monster list
 * that takes the place of a MonsterView. MonsterGui keeps its own copy of the rows handed to it
 * through SetList, ChangeModel and AddModel. Its Draw, called from an OnGUI pass elsewhere,
 * renders those rows and turns button presses into events on lazily created UniRx subjects. Draw
 * and its helpers read the GameModel that Start receives asynchronously, so that model must have
 * arrived first. Assigning a partner takes two steps: a row's toggle sets selectedMonster, then a
 * job button or the detach button emits a Pair and clears the selection.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;


public class GoToDebugMenuGui : MonoBehaviour
{
    public GoToDebugMenuGui()
    {

    }

    void OnGUI()
    {
        // Layout works in a virtual space 480 units tall. The matrix scales every GUI coordinate
        // by Screen.height / 480, so on a 1080-pixel-high screen scaleAmount is 2.25.
        float BASE_HEIGHT = 480;
        float scaleAmount = Screen.height / BASE_HEIGHT;
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * scaleAmount);
        // Dividing the width by the scale converts it to virtual units, so the button sits 25
        // units from the right edge. For 1920x1080 the virtual width is about 853.3, the button
        // spans 828.3 to 853.3, and it covers 56.25 by 45 real pixels in the top-right corner.
        if (GUI.Button(new Rect(Screen.width / scaleAmount - 25, 0, 25, 20), "D"))
        {
            // LoadScene in this form finishes on a later frame, so Destroy still runs on this
            // object during the current pass.
            SceneManager.LoadScene("DebugMenu");
            Destroy(gameObject);
        }
    }
}
public class MonsterGui : MonsterView
{
    /// <summary>
    /// Tab labels for Draw's selection grid: index 0 shows levels with a +1 button, and index 1
    /// shows partner toggles.
    /// </summary>
    static readonly string[] options = new[] { "レベル", "パートナー" };
    /// <summary>
    /// Job buttons drawn by DrawPartner, in this order. HeroJobType.None is not listed; Draw sends
    /// it only through the detach button.
    /// </summary>
    static readonly HeroJobType[] jobTypes = new[] { HeroJobType.Mage, HeroJobType.Axeman, HeroJobType.Archer, HeroJobType.Healer, HeroJobType.Monk, HeroJobType.Thief };
    public PartyGui partyGui;
    /// <summary>
    /// Rows supplied from outside. SetList replaces them all, and ChangeModel addresses them by
    /// index.
    /// </summary>
    List<MonsterListModel> list = new List<MonsterListModel>();
    GameModelContainer gameModelContainer;
    /// <summary>
    /// Stays null until the container's model subscription in Start fires, and Draw dereferences it
    /// without a check.
    /// </summary>
    GameModel gameModel;
    bool visible;

    /// <summary>
    /// Each subject is created on the first matching Observe* call. Until then, the null checks in
    /// the draw code drop clicks silently.
    /// </summary>
    Subject<MonsterListModel> click;
    Subject<Unit> closeClick;
    Subject<Pair> pair;

    public override void Show()
    {
        visible = true;
    }

    public override void Hide()
    {
        visible = false;
    }

    /// <summary>
    /// Header text is not shown by this view. This overload ignores its arguments, while the
    /// ScrollHeaderType overload throws.
    /// </summary>
    public override void SetHeader( string mana, string title )
    {

    }
    public override void SetHeader( ScrollHeaderType headerType, string num, string name )
    {
        throw new NotSupportedException();
    }
    public override void SetList( MonsterListModel[] models )
    {
        list.Clear();
        list.AddRange( models );
    }
    /// <summary>
    /// index must be a valid position in the current list, or List&lt;T&gt; throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public override void ChangeModel( int index, MonsterListModel model )
    {
        list[index] = model;
    }
    /// <summary>
    /// Returns the new row's index so a caller can update that row later through ChangeModel.
    /// </summary>
    public override int AddModel(MonsterListModel model)
    {
        list.Add(model);
        return list.Count - 1;
    }
    public override IObservable<Unit> ObserveCloseClick()
    {
        // AddTo(gameObject) disposes the subject when this GameObject is destroyed.
        return closeClick?? (closeClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<MonsterListModel> ObserveClick()
    {
        return click ?? (click = new Subject<MonsterListModel>().AddTo(gameObject));
    }

    public override IObservable<Pair> ObservePair()
    {
        return pair ?? (pair = new Subject<Pair>().AddTo(gameObject));
    }

    /// <summary>
    /// Both fields persist across OnGUI passes. The selection survives switching back to the level
    /// tab, so the partner buttons below still appear there.
    /// </summary>
    int currentOption;
    MonsterListModel selectedMonster;

    public void Draw()
    {
        if( !visible )
        {
            return;
        }
        // SelectionGrid returns the clicked index or the one passed in, so feeding currentOption
        // back keeps the chosen tab.
        currentOption = GUILayout.SelectionGrid(currentOption, options, options.Length, "Toggle");
        foreach (var item in list)
        {
            DrawMonster(item, currentOption);
        }
        // Every monster type missing from the inventory gets a "+" row on either tab. Owned types
        // hit the empty branch and draw nothing.
        foreach (var type in gameModel.MonsterTypeProvider.AllObjects())
        {
            if (gameModel.MonsterInventory.ItemsForIds.ContainsKey(type.Id))
            {
            }
            else
            {
                using (GuiScope.Horizontal())
                {
                    GUILayout.Label(type.Name);

                    if (GUILayout.Button("+"))
                    {
                        // The new MonsterModel is built from the game's ticker, mana wallet and
                        // hero aliveness, then appended straight to the inventory without going
                        // through any subject.
                        var context = new MonsterCreationContext
                        {
                            Ticks = gameModel.Ticker,
                            ManaWallet = gameModel.MoneyInventory.ManaWallet,
                            HeroAliveness = gameModel.HeroAliveness,
                        };
                        gameModel.MonsterInventory.MutableItems.Add(new MonsterModel(type, context));
                    }
                }
            }
        }



        if (selectedMonster == null)
        {
            return;
        }
        // A selection that already has a partner offers only detaching. A Pair with
        // HeroJobType.None carries that request to subscribers.
        if (selectedMonster.partner != null)
        {
            if (GUILayout.Button("モンスターをヒーローから外す"))
            {
                if (this.pair != null)
                {
                    this.pair.OnNext(new Pair() { monster = selectedMonster, jobType = HeroJobType.None });
                }
                // The selection is cleared whether or not anyone subscribed to the pair stream.
                selectedMonster = null;
            }
        }
        else
        {

            GUILayout.Label("モンスターをヒーローに設定する:");
            foreach (var jobType in jobTypes)
            {
                DrawPartner(jobType);
            }
        }
    }

    void Start()
    {
        // The model arrives through a subscription, so gameModel can still be null for the first
        // frames after Start.
        gameModelContainer = GameModelContainer.FindWithTag();
        gameModelContainer.Model.TakeNotNullOne().Subscribe(x => gameModel = x).AddTo(gameObject);
    }


    void DrawMonster(MonsterListModel item, int optionIndex)
    {
        using (GuiScope.Horizontal())
        {
            GUILayout.Label(item.name);

            // Tab 0 shows the level and a +1 button that stays greyed out unless enable_one is
            // set. A press forwards the row through click for the subscriber to act on.
            if (optionIndex == 0)
            {
                GUILayout.Label(string.Format("Lv.{0}", item.level));
                using (GuiScope.Enabled(item.enable_one))
                {
                    if (GUILayout.Button(string.Format("+1 (M{0})", item.cost_one)))
                    {
                        if (click != null)
                        {
                            click.OnNext(item);
                        }
                    }
                }
            }
            else if (optionIndex == 1)
            {
                // Sleeping monsters show only their remaining time and cannot be selected.
                if (item.sleep)
                {
                    GUILayout.Label(string.Format("残り{0}", item.time));
                }
                else
                {
                    string label;
                    if (item.partner != null)
                    {
                        label = item.partner.name;
                    }
                    else
                    {
                        label = "N/A";
                    }

                    // The two toggle branches act as a radio group. Clicking the selected row
                    // unticks it and clears the selection, and clicking another row moves the
                    // selection there. Only the row equal to selectedMonster is drawn ticked.
                    if ( selectedMonster == item )
                    {
                        var b = GUILayout.Toggle(true, label );
                        if( !b )
                        {
                            selectedMonster = null;
                        }
                    }
                    else
                    {
                        bool toggle = GUILayout.Toggle( selectedMonster == item, label);
                        if( toggle )
                        {
                            selectedMonster = item;
                        }
                    }
                 }
            }
        }
    }



/// <summary>
/// Called once per entry in jobTypes. A press with nothing selected does nothing.
/// </summary>
void DrawPartner(HeroJobType jobType)
{
    if (GUILayout.Button(jobType.ToString()))
    {
        if( selectedMonster != null )
        {
            if (this.pair != null)
            {
                this.pair.OnNext(new Pair() { monster = selectedMonster, jobType = jobType });
            }
            selectedMonster = null;
        }
    }
}


/// <summary>
/// Maps rows to inventory models lazily, so each lookup runs only as the result is enumerated.
/// </summary>
IEnumerable<MonsterModel> ToModels(List<MonsterListModel> list)
{
    return list.Select(x => ModelById(x.id));
}


MonsterModel ModelById(string id)
{
    // Looks up the row id through the inventory's indexer with no presence check.
    return gameModel.MonsterInventory.ItemsForIds[id];
}
}
