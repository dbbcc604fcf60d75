/*
 * IMGUI panel that takes the place of a ShopView, listing perk rows given through SetList,
 * ChangeModel and AddModel and drawing them when Draw is called during an OnGUI pass. Each row
 * pairs the ShopListModel with the live perk model looked up by id in the GameModel. Start
 * receives that model asynchronously, and it must be present before the first visible Draw. Buy
 * presses go out through a lazily created click subject, while the "+" button edits the perk count
 * directly.
 */
using System.Collections.Generic;
using System;
using UniRx;
using UnityEngine;


public class PerkGui : ShopView
{
    GameModelContainer gameModelContainer;
    GameModel gameModel;
    bool visible;
    List<ShopListModel> list = new List<ShopListModel>();

    /// <summary>
    /// Created on first ObserveClick; until then Buy presses are dropped.
    /// </summary>
    Subject<ShopListModel> click;
    Subject<Unit> closeClick;

    public override void Show()
    {
        visible = true;
    }

    public override void Hide()
    {
        visible = false;
    }

    public override void SetHeader( string diamond, string title )
    {

    }
    public override void SetHeader( ScrollHeaderType headerType, string num, string name )
    {
        throw new NotSupportedException();
    }
    public override void SetList( ShopListModel[] models )
    {
        list.Clear();
        list.AddRange( models );
    }

    public override void ChangeModel( int index, ShopListModel model )
    {
        list[index] = model;
    }
    public override void AddModel(ShopListModel model)
    {
        list.Add(model);
    }

    public override IObservable<Unit> ObserveCloseClick()
    {
        return closeClick?? (closeClick = new Subject<Unit>().AddTo(gameObject));
    }
    public override IObservable<ShopListModel> ObserveClick()
    {
        return click ?? (click = new Subject<ShopListModel>().AddTo(gameObject));
    }


    public void Draw()
    {
        if( !visible )
        {
            return;
        }
        foreach (var item in list)
        {
            DrawPerk( item );
        }
    }

    void Start()
    {
        gameModelContainer = GameModelContainer.FindWithTag();
        gameModelContainer.Model.TakeNotNullOne().Subscribe(x => gameModel = x).AddTo(gameObject);
    }


    void DrawPerk(ShopListModel perk )
    {
        using( GuiScope.Horizontal() )
        {
            // The row's id must be a key of PerkInventory.ItemsForIds. The label shows the live
            // count, not a value copied into the row.
            var model = gameModel.PerkInventory.ItemsForIds[perk.id];
            GUILayout.Label( $"{perk.name} x{model.Count.Value}" );
            if( GUILayout.Button("+") )
            {
                // Raises the owned count by one at no cost, outside the click stream.
                model.Count.Value += 1;
            }
            // Both Buy variants share perk.enable and emit the same row. isDiamond only picks the
            // label, so cost 50 shows "Buy (D50)" or "Buy (50)".
            using( GuiScope.Enabled(perk.enable ) )
            {
                if( perk.isDiamond )
                {
                    if(GUILayout.Button(string.Format("Buy (D{0})", perk.cost) ) )
                    {
                        if (this.click != null)
                        {
                            this.click.OnNext( perk );
                        }
                    }
                }
                else
                {
                    if(GUILayout.Button(string.Format("Buy ({0})", perk.cost) ) )
                    {
                        if (this.click != null)
                        {
                            this.click.OnNext( perk );
                        }
                    }
                }
            }
        }
    }
}
