/*
 * Shows a fairy with a treasure box while the game model's gift inbox holds at least one reward.
 * It also runs an ad dialog for video gifts. Initialize creates two bool ReactiveProperties,
 * visible for the fairy and adDialogVisible for the dialog, whose subscriptions do the actual
 * showing and hiding. It then calls the base Initialize. OnLoaded maps the inbox count onto
 * visible and, only while visible, listens for clicks, expirations and box openings. Opening the
 * box either receives a non-video FairyGift at once or goes through ShowAdDialog, which keeps its
 * subscriptions in adDialogDisposable so that at most one dialog flow stays live.
 */
using System;
using UniRx;
using UniRx.Diagnostics;
using UnityEngine;

public class FairyViewPresenter : GameModelPresenterBase
{
    private static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("FairyViewPresenter");

    public FairyView view;
    public AdDialogView adDialog;

    private ReactiveProperty<bool> visible;

    private SerialDisposable adDialogDisposable;
    private ReactiveProperty<bool> adDialogVisible;

    protected override void Initialize(IReadOnlyReactiveProperty<GameModel> gameModel)
    {
        // Returning here skips base.Initialize as well as the creation of visible, adDialogVisible
        // and adDialogDisposable, which OnLoaded and ShowAdDialog use.
        if (!view)
        {
            logger.Warning("view is null");
            return;
        }

        visible = new ReactiveProperty<bool>(false)
            .AddTo(gameObject);

        // A ReactiveProperty emits its current value on subscribe, so this immediately hides the
        // fairy and treasure box at start.
        visible
            .Subscribe(x =>
            {
                if (x)
                {
                    view.Show();
                }
                else
                {
                    view.HideFairy();
                    view.HideTreasureBox();
                }
            })
            .AddTo(gameObject);

        adDialogDisposable = new SerialDisposable().AddTo(gameObject);

        adDialogVisible = new ReactiveProperty<bool>(false)
            .AddTo(gameObject);

        // With the initial false, this immediately hides the dialog and publishes a false
        // CeasefireVote. The vote is published before showing and after hiding, so it brackets the
        // time the dialog is on screen.
        adDialogVisible
            .Subscribe(x =>
            {
                if (x)
                {
                    MessageBroker.Default.Publish(new CeasefireVote("FAIRY_DIALOG", true));
                    adDialog.Show();
                }
                else
                {
                    adDialog.Hide();
                    MessageBroker.Default.Publish(new CeasefireVote("FAIRY_DIALOG", false));
                }
            })
            .AddTo(gameObject);

        base.Initialize(gameModel);
    }

    protected override IDisposable OnLoaded(GameModel model)
    {
        var group = new CompositeDisposable();

        // DistinctUntilChanged reduces count changes to switches between zero and one-or-more. For
        // example, counts 1, 2, 1 give a single true.
        model.GiftInbox.Rewards
            .ObserveCountChanged()
            .Select(x => x >= 1)
            .DistinctUntilChanged()
            .Subscribe(x =>
            {
                if (x)
                {
                    visible.Value = true;
                }
                else
                {
                    visible.Value = false;
                }
            })
            .AddTo(group);

        // Holds the subscriptions of the current visible period. Assigning a new value disposes
        // the previous one.
        SerialDisposable fairyDisposable = new SerialDisposable().AddTo(group);

        visible
            .Subscribe(show =>
            {
                if (show)
                {
                    // Clearing first disposes any earlier period's subscriptions before a new set
                    // is built.
                    fairyDisposable.Disposable = null;

                    CompositeDisposable innerGroup = new CompositeDisposable();

                    // clicked belongs to this visible period only, so each period starts
                    // unclicked.
                    bool clicked = false;

                    view
                        .ObserveClick()
                        .Subscribe(_ =>
                        {
                            clicked = true;
                        })
                        .AddTo(innerGroup);

                    model.Fairy
                        .ObserveExpired()
                        .Subscribe(reward =>
                        {
                            // Once the fairy has been clicked, expired rewards stay in the inbox.
                            // Otherwise each one is removed and the result is logged.
                            if (clicked)
                                return;

                            var removed = model.GiftInbox.Remove(reward);
                            logger.LogFormatLazy("remove an expired gift, success={0}", removed);
                        })
                        .AddTo(innerGroup);

                    view
                        .ObserveOpenBox()
                        .Subscribe(_ =>
                        {
                            // Only the first inbox reward is considered, and only when it is a
                            // FairyGift. In any other case the box click does nothing.
                            if (model.GiftInbox.Rewards.Count <= 0)
                                return;

                            var fairyReward = model.GiftInbox.Rewards[0] as Rewards.FairyGift;
                            if (fairyReward == null)
                                return;

                            if (fairyReward.Video)
                            {
                                logger.Log("show ad dialog");
                                ShowAdDialog(model, fairyReward);
                            }
                            else
                            {
                                logger.LogFormatLazy("receive non-video reward, reward=({0})", fairyReward.InnerReward);
                                model.GiftInbox.Receive(fairyReward);
                            }
                        })
                        .AddTo(innerGroup);

                    fairyDisposable.Disposable = innerGroup;
                }
                else
                {
                    // Disposing the period's subscriptions means clicks, expirations and box
                    // openings are ignored until the fairy shows again.
                    fairyDisposable.Disposable = null;
                }
            })
            .AddTo(group);

        return group;
    }

    private void ShowAdDialog(GameModel model, Rewards.FairyGift giftReward)
    {
        AdDialogView.IconType icon;
        string message;
        // Each supported inner reward type picks an icon and a localized format, with its
        // Amount.Value run through NumberFormatter and inserted into the format.
        if (giftReward.InnerReward is Rewards.DropGold)
        {
            icon = AdDialogView.IconType.Gold;
            var format = Localization.Get("ad_dialog_gold_format");
            var num = NumberFormatter.ToString(((Rewards.DropGold) giftReward.InnerReward).Amount.Value);
            message = string.Format(format, num);
        }
        else if (giftReward.InnerReward is Rewards.DropDiamonds)
        {
            icon = AdDialogView.IconType.Diamond;
            var format = Localization.Get("ad_dialog_diamonds_format");
            var num = NumberFormatter.ToString(((Rewards.DropDiamonds) giftReward.InnerReward).Amount.Value);
            message = string.Format(format, num);
        }
        else if (giftReward.InnerReward is Rewards.Mana)
        {
            icon = AdDialogView.IconType.Mana;
            var format = Localization.Get("ad_dialog_mana_format");
            var num = NumberFormatter.ToString(((Rewards.Mana) giftReward.InnerReward).Amount.Value);
            message = string.Format(format, num);
        }
        else if (giftReward.InnerReward is Rewards.Rune)
        {
            icon = AdDialogView.IconType.Rune;
            var format = Localization.Get("ad_dialog_runes_format");
            var num = NumberFormatter.ToString(((Rewards.Rune) giftReward.InnerReward).Amount.Value);
            message = string.Format(format, num);
        }
        else
        {
            // An unsupported reward type tears down any open dialog flow and shows nothing.
            adDialogDisposable.Disposable = null;
            return;
        }

        var group = new CompositeDisposable();
        // Any previous flow's subscriptions are disposed before the new group is installed.
        adDialogDisposable.Disposable = null;
        adDialogDisposable.Disposable = group;

        adDialogVisible.Value = true;
        adDialog.SetIconType(icon);
        adDialog.SetMessage(message);
        adDialog.SetWatched(false);

        // Video and cancel clicks are merged, and TakeOne keeps only the first one. Later clicks
        // on either button do not restart the choice.
        adDialog.ObserveVideoClick()
            .Select(_ => true)
            .Merge(adDialog.ObserveCancelClick().Select(_ => false))
            .TakeOne()
            .Subscribe(ok =>
            {
                if (ok)
                {
                    // A successful play marks the dialog as watched and waits for the present
                    // click. A failed play removes the gift, the same as cancelling.
                    VideoAdHelper.PlayVideoAsync()
                        .Subscribe(success =>
                        {
                            if (success)
                            {
                                adDialog.SetWatched(true);
                                adDialog.ObservePresentClick()
                                    .Subscribe(_ =>
                                    {
                                        logger.LogFormatLazy("receive video reward, reward=({0})", giftReward.InnerReward);
                                        model.GiftInbox.Receive(giftReward);
                                        adDialogVisible.Value = false;
                                        // Clearing adDialogDisposable disposes group, including
                                        // this subscription, so the gift is received at most once
                                        // per flow.
                                        adDialogDisposable.Disposable = null;
                                    })
                                    .AddTo(group);
                            }
                            else
                            {
                                logger.Log("discard video reward");
                                model.GiftInbox.Remove(giftReward);
                                adDialogVisible.Value = false;
                                adDialogDisposable.Disposable = null;
                            }
                        })
                        .AddTo(group);
                }
                else
                {
                    logger.Log("discard video reward");
                    // Removing the gift lowers the inbox count, and if it was the last reward,
                    // OnLoaded's count subscription hides the fairy.
                    model.GiftInbox.Remove(giftReward);
                    adDialogVisible.Value = false;
                    adDialogDisposable.Disposable = null;
                }
            })
            .AddTo(group);
    }
}
