/*
 * Presents an achievement list as NGUI grid cells built from a prefab, under a header showing a
 * count, a name and one of three icons. Cells are rebuilt wholesale by SetList, appended by
 * AddModel or updated in place by index; cell clicks and the close button reach subscribers
 * through subjects created on first observation and disposed with the game object.
 */
using System;
using UniRx;
using UnityEngine;

public class AchievementScrollUI : AchievementView
{
	public UISprite diamond;

	public UISprite coin;

	public UISprite feed;

	public UILabel count;

	public UILabel headerName;

    private Subject<Unit> closeClick;

    private Subject<AchievementListModel> click;

	public UIGrid grid;
	
	
	public AchievementCell achievementCellPrefab;

	public AchievementScrollUI()
	{
	}

	public override void Show()
	{
		gameObject.SetActive(true);
	}
	
	public override void Hide()
	{
		gameObject.SetActive(false);
	}
	
	public override void SetHeader(AchievementView.ScrollHeaderType headerType, string num, string name)
	{
        // All three icons are hidden first, so exactly the matching one shows, or none for any
        // other header type.
        this.diamond.gameObject.SetActive(false);
		this.coin.gameObject.SetActive(false);
        this.feed.gameObject.SetActive(false);
		if (headerType == AchievementView.ScrollHeaderType.Diamond)
		{
            this.diamond.gameObject.SetActive(true);
		}
		if (headerType == AchievementView.ScrollHeaderType.Coin)
		{
			this.coin.gameObject.SetActive(true);
		}
        if (headerType == AchievementView.ScrollHeaderType.Feed)
        {
            this.feed.gameObject.SetActive(true);
        }
		this.count.text = num;
		this.headerName.text = name;
	}

	public override void SetList(AchievementListModel[] models)
	{
		NGUITools.DestroyChildren(this.grid.transform);
		for (int i = 0; i < models.Length; i++)
		{
			AchievementCell achievementCell = UnityEngine.Object.Instantiate<AchievementCell>(this.achievementCellPrefab);
			achievementCell.SetModel(models[i]);
			achievementCell.transform.SetParent(this.grid.transform, false);
		}
		this.grid.Reposition();
	}

	public override void ChangeModel(int index, AchievementListModel model)
	{
		// index is the cell's position among the grid's children, so it must follow the order in
		// which SetList and AddModel added cells; an out-of-range index throws.
		Transform child = this.grid.transform.GetChild(index);
		child.GetComponent<AchievementCell>().SetModel(model);
	}

	public override void AddModel(AchievementListModel model)
	{
		AchievementCell achievementCell = UnityEngine.Object.Instantiate<AchievementCell>(this.achievementCellPrefab);
		achievementCell.SetModel(model);
		achievementCell.transform.SetParent(this.grid.transform, false);
		this.grid.Reposition();
	}

    public override IObservable<Unit> ObserveCloseClick()
    {
        return this.closeClick ?? (this.closeClick = new Subject<Unit>().AddTo(this.gameObject));
    }

    public override IObservable<AchievementListModel> ObserveClick()
    {
        return this.click ?? (this.click = new Subject<AchievementListModel>().AddTo(this.gameObject));
    }

	public void OnCloseClick()
	{
        if (this.closeClick != null)
        {
            this.closeClick.OnNext(Unit.Default);
        }
	}

	public void OnCellClick(AchievementListModel model)
	{
        // The achievement sound plays only when something has subscribed to clicks.
        if (this.click != null)
        {
            this.click.OnNext(model);
			SE.Play("se_achievement");
        }
	}

}
