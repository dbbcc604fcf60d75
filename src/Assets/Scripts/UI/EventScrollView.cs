/*
 * Shows the event list screen: SetList fills a grid with EventCell copies, ShowStartView swaps the
 * grid for a start panel and ReturnList swaps back. Clicks arrive through the public On...Click
 * methods and leave through lazily created subjects. While LockToStartView(true) is in effect,
 * every one of these clicks is dropped. A subject exists only after its Observe method has been
 * called, so clicks made before that are lost.
 */
using System;
using UnityEngine;
using UniRx;

public class EventScrollView : EventView 
{
    // ヘッダ
    public UISprite diamond;        // ダイアモンドアイコン
    public UISprite coin;           // 金貨アイコン
    public UISprite feed;           // エサのアイコン
    public UILabel count;           // 回数
    public UILabel headerName;      // ヘッダに表示する文字列

    // コンテンツ左
    public UILabel listMessage; // イベントが無い場合に表示するメッセージ

    /// <summary>
    /// イベント系のスタートボタンが押されたらこのイベントにロックをかける
    /// </summary>
    bool isStartLocked = false;

    /// <summary>
    /// Each subject is created on its first Observe call and tied to the GameObject through AddTo,
    /// so it is disposed when the object is destroyed.
    /// </summary>
    Subject<Unit> closeClick;
    Subject<EventListModel> click;
    Subject<Unit> returnClick;
    Subject<Unit> rewordInfoClick;
    Subject<Unit> startClick;

    // コンテンツリスト系
    public UIGrid grid;
    public EventCell eventCell;

    // 右側のコンテンツ             
    public EventStartUI startView;

    public override void Show() 
    {
        gameObject.SetActive(true);
    }

    public override void Hide() 
    {
        gameObject.SetActive(false);
    }

    public override void SetHeader(ScrollHeaderType headerType, string num, string name)
    {
        // All three icons are turned off first, leaving only the one that matches headerType on;
        // any other header type leaves none visible.
        diamond.gameObject.SetActive(false);
        coin.gameObject.SetActive(false);
        feed.gameObject.SetActive(false);

        switch(headerType)
        {
            case ScrollHeaderType.Diamond:
            {
                diamond.gameObject.SetActive(true);
            }
            break;

            case ScrollHeaderType.Coin:
            {
                coin.gameObject.SetActive(true);
            }
            break;

            case ScrollHeaderType.Feed:
            {
                feed.gameObject.SetActive(true);
            }
            break;
        }
        count.text = num;
        headerName.text = name;
    }

    public override void SetList(EventListModel[] models) 
    {   
        // イベントが無い場合はメッセージを表示する
        listMessage.gameObject.SetActive(models.Length == 0);

        // イベントリストのリセット
        NGUITools.DestroyChildren(grid.transform);

        // One fresh cell is cloned per model, so the grid's child order follows the models array;
        // ChangeModel depends on this when it looks a cell up by index.
        for(var i = 0; i < models.Length; i++)
        {
            var e = Instantiate(eventCell);
            e.SetModel(models[i]);

            // Passing false keeps the cell's local transform values rather than its world
            // position, so the cell is placed in the grid's own space.
            e.transform.SetParent(grid.transform, false);
        }

        // The 10-unit vertical gap is set before Reposition so the new layout uses it.
        grid.marginY = 10;
        grid.Reposition();
    }

    public override void ChangeModel(int index, EventListModel model)
    {
        // index is a child index of the grid and matches the order in which SetList and AddModel
        // created the cells; an index outside that range makes GetChild fail.
        var item = grid.transform.GetChild(index);
        item.GetComponent<EventCell>().SetModel(model);
    }

    public override void AddModel(EventListModel model)
    {
        var e = Instantiate(eventCell);
        e.SetModel(model);

        e.transform.SetParent(grid.transform, false);

        // Reposition lays the new cell out after the existing ones, and the list now has at least
        // one entry.
        grid.Reposition();

        // イベントが無い場合はメッセージを消す
        listMessage.gameObject.SetActive(false);
    }

    public override void ShowStartView(EventStartModel model) 
    {
        startView.SetModel(model);
        startView.gameObject.SetActive(true);

        // The list is hidden while the start panel is shown; ReturnList reverses both.
        grid.gameObject.SetActive(false);

        // イベントが無い場合はメッセージを消す
        listMessage.gameObject.SetActive(false);
    }

    public override void SetListMessage(string message) {
        listMessage.text = message;
    }

    public override void ChangeStartModel(EventStartModel model) {
        startView.SetModel(model);
    }

    public override void ReturnList() 
    {
        startView.gameObject.SetActive(false);
        grid.gameObject.SetActive(true);
    }

    public override void LockToStartView(bool isLock) 
    {
        // The flag gates all five click handlers below, and the start panel's button changes to
        // its red sprite while the lock is set.
        this.isStartLocked = isLock;
        startView.Lock(isLock);
    }

    public override void SetEggSpriteName(string spriteName) {
        
    }

    public override IObservable<Unit> ObserveCloseClick() {
        return closeClick ?? (closeClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<EventListModel> ObserveClick() {
        return click ?? (click = new Subject<EventListModel>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveReturnClick() {
        return returnClick ?? (returnClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveRewordInfoClick() {
        return rewordInfoClick ?? (rewordInfoClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<Unit> ObserveStartClick() {
        return startClick ?? (startClick = new Subject<Unit>().AddTo(gameObject));
    }

    public void OnCloseClick() {
        if(!isStartLocked && closeClick != null) {
            closeClick.OnNext(Unit.Default);
        }
    }

    public void OnCellClick(EventListModel model) {
        if(!isStartLocked && click != null) {
            click.OnNext(model);
            // The sound plays only when the click is actually forwarded.
            SE.Play("se_achievement");
        }
    }

    public void OnReturnClick() {
        if(!isStartLocked && returnClick != null) {
            returnClick.OnNext(Unit.Default);
        }
    }

    public void OnStartClick() {
        if(!isStartLocked && startClick != null) {
            startClick.OnNext(Unit.Default);
        }
    }
    
    public void OnRewordInfoClick() {
        if(!isStartLocked && rewordInfoClick != null) {
            rewordInfoClick.OnNext(Unit.Default);
        }
    }
}
