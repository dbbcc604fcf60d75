/*
 * Shows the achievement list with Unity's immediate-mode GUI. Show and Hide only flip a flag, and
 * the list setters replace, update or append the stored models. Draw renders nothing while hidden;
 * otherwise it draws one row per model and a button that opens the Google Play achievements
 * screen. Because it uses GUILayout, Draw has to be called during a GUI pass. A row's Complete
 * button sends that model through a subject that is created on the first ObserveClick call, so
 * presses made before anyone subscribes are dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class AchievementGui : AchievementView
{
    bool visible;
    List<AchievementListModel> list = new List<AchievementListModel>();
    Subject<AchievementListModel> click;
    Subject<Unit> closeClick;

    public override void Show()
    {
        visible = true;
    }

    public override void Hide()
    {
        visible = false;
    }

    public override void SetHeader(string diamond, string title)
    {
    }

    public override void SetHeader(AchievementView.ScrollHeaderType headerType, string num, string name)
    {
        throw new NotSupportedException();
    }

    public override void SetList(AchievementListModel[] models)
    {
        list.Clear();
        list.AddRange(models);
    }
    public override void ChangeModel(int index, AchievementListModel model)
    {
        // The index must be inside the current list or the indexer throws; use AddModel to grow
        // it.
        list[index] = model;
    }
    public override void AddModel(AchievementListModel model)
    {
        list.Add(model);
    }

    public override IObservable<Unit> ObserveCloseClick()
    {
        // The subject is created on first request and then reused; AddTo disposes it with the game
        // object.
        return closeClick ?? (closeClick = new Subject<Unit>().AddTo(gameObject));
    }

    public override IObservable<AchievementListModel> ObserveClick()
    {
        return click ?? (click = new Subject<AchievementListModel>().AddTo(gameObject));
    }

    public void Draw()
    {
        if (!visible) {
            return;
        }

        foreach (var achievement in list) {
            DrawAchievement(achievement);
        }
        if (GUILayout.Button("Google Play"))
        {
            SA_Singleton<GooglePlayManager>.Instance.ShowAchievementsUI();
        }
    }

    private void DrawAchievement(AchievementListModel achievement)
    {
        GUILayout.BeginHorizontal();

        GUILayout.Label(achievement.name);

        if (achievement.isDone) {
            GUILayout.Label("COMPLETED");
        }
        else {
            // The button is greyed out until the model is achieved, and rows already done show a
            // label instead.
            using (GuiScope.Enabled(achievement.isAchieved)) {
                // The null check skips the event when ObserveClick has never been called.
                if (GUILayout.Button("Complete") && click != null) {
                    click.OnNext(achievement);
                }
            }
        }

        GUILayout.EndHorizontal();
    }
}
