/*
 * Binds the header to the model: wallet amounts, round, the wave or boss label, the monster name
 * and HP bar, and the boss button. The settings and egg buttons publish requests. Every
 * subscription goes into one CompositeDisposable, which is returned to the base class and lives
 * until the GameObject is destroyed.
 */
using System;
using UniRx;
using UnityEngine;

public class HeaderViewPresenter : GameModelPresenterBase
{
    public HeaderView view;

    protected override IDisposable OnLoaded(GameModel model)
    {
        var disposable = new CompositeDisposable();

        model.MoneyInventory.GoldWallet
            .Subscribe(x => view.SetCoinNum(NumberFormatter.ToString(x.Value)))
            .AddTo(disposable);

        model.MoneyInventory.DiamondWallet
            .Subscribe(x => view.SetDiamondNum(NumberFormatter.ToString(x.Value)))
            .AddTo(disposable);


        model.StageProgress.Round
            .Subscribe(x => view.SetAreaName(x.ToString()))
            .AddTo(disposable);

        // CombineLatest shows nothing until all four sources have emitted. The label is chosen in
        // order: boss first, then canceled, and otherwise "wave/per", so wave 3 of 10 shows
        // "3/10".
        model.StageProgress.IsBoss
            .CombineLatest(model.StageProgress.BossCanceled,
                model.StageProgress.Wave,
                model.StageStatus.WavesPerRound,
                (boss, canceled, wave, per) => Tuple.Create(boss, canceled, wave, per))
            .Subscribe(tuple =>
            {
                var boss = tuple.Item1;
                var canceled = tuple.Item2;
                var wave = tuple.Item3;
                if (boss)
                {
                    view.SetStageName(Localization.Get("header_boss"));
                }
                else if (canceled)
                {
                    view.SetStageName(Localization.Get("header_boss_canceled"));
                }
                else
                {
                    view.SetStageName(string.Format("{0}/{1}", wave, tuple.Item4));
                }
            })
            .AddTo(disposable);

        model.BattleTarget.SpawnInfo
            .Subscribe(info =>
            {
                if (info != null)
                {
                    // The display name is looked up by spawn id in ItemsForIds. A tag starting
                    // with "boss" appends a suffix, so "Slime" becomes "Slime (BOSS)". A null
                    // spawn info hides the HP bar.
                    var name = model.EnemyTypeContainer.ItemsForIds[info.Id].Name;
                    if (info.Tag.StartsWith("boss"))
                    {
                        name += " (BOSS)";
                    }

                    view.SetMonsterHpVisible(true);
                    view.SetMonsterName(name);
                }
                else
                {
                    view.SetMonsterHpVisible(false);
                }
            })
            .AddTo(disposable);

        // TapSprint targets show a full bar with "∞". Other targets show the normalized value as a
        // float, with current HP clamped at 0 before formatting.
        model.BattleTarget.TargetType.CombineLatestIntoTuple(Health.NormalizedAsObsrevable(model.BattleTarget.Health, 1000))
            .Subscribe(tuple =>
            {
                var type = tuple.Item1;
                if (type == BattleTargetType.TapSprint)
                {
                    view.SetMonsterHp(1f, "∞");
                }
                else
                {
                    var normalized = tuple.Item2;
                    var nValue = (float)normalized;
                    var hp = model.BattleTarget.Health.Current.Value;
                    if (hp < 0)
                        hp = 0;
                    var hpFormatted = NumberFormatter.ToString(hp);
                    view.SetMonsterHp(nValue, hpFormatted);
                }
            })
            .AddTo(disposable);

        // Both closures below capture bossButton, so the click handler acts on whichever button is
        // shown. 0 means the button is hidden and clicks are ignored.
        const int bossButtonCancel = 1;
        const int bossButtonLeave = 2;
        int bossButton = 0;

        model.StageProgress.Boss
            .CombineLatest(model.StageProgress.BossCanceled, (boss, canceled) => Tuple.Create(boss, canceled))
            .Subscribe(tuple =>
            {
                var boss = tuple.Item1;
                var canceled = tuple.Item2;
                if (boss)
                {
                    if (canceled)
                    {
                        bossButton = bossButtonCancel;
                        view.ShowBossBattleButton();
                    }
                    else
                    {
                        bossButton = bossButtonLeave;
                        view.ShowBossLeaveButton();
                    }
                }
                else
                {
                    bossButton = 0;
                    view.HideBossButton();
                }
            })
            .AddTo(disposable);

        view.ObserveBossButtonClick()
            .Subscribe(_ =>
            {
                // Leave sets BossCanceled to true, and the battle button sets it back to false.
                // The combined stream above then switches which button is shown.
                if (bossButton == bossButtonLeave)
                    model.StageProgress.BossCanceled.Value = true;
                else if (bossButton == bossButtonCancel)
                    model.StageProgress.BossCanceled.Value = false;
            })
            .AddTo(disposable);

        // Settings and egg clicks only publish request messages; whatever handles them elsewhere
        // opens the dialogs.
        view.ObserveSettingButtonClick()
            .Subscribe(_ => MessageBroker.Default.Publish(SettingsDialogRequest.Default))
            .AddTo(disposable);

        view.ObserveEggButtonClick()
            .Subscribe(_ => MessageBroker.Default.Publish(EggViewRequest.Default))
            .AddTo(disposable);

        return disposable;
    }
}
