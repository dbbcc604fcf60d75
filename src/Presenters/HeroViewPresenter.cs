/*
 * Binds a HeroModel, delivered through a reactive property, to a HeroView. The bindings cover
 * health, damage, death, grade-up, attack, skill, revive, the partner sprite and the new-hero
 * effect. Initialize subscribes to args.Hero. Each non-null hero tears down the previous hero's
 * bindings, shows the view and builds a fresh group held in a SerialDisposable, and a null hero
 * disposes that group and hides the view. Attacks loop between model and view: the model's
 * AttackTrigger starts the view animation, and the view's hit event calls back into the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using UniRx.Toolkit;
using NguiTriggers;
using UniRx.Diagnostics;
using ScottGarland;
using UnityEngine.UI;

public class HeroViewPresenter : PresenterBase<HeroViewPresenterArgs>
{
    /// <summary>
    /// Assigned in the inspector; when it is missing, Initialize only logs a warning and binds
    /// nothing.
    /// </summary>
    public HeroView view;

    static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("HeroViewPresenter");

    protected override IPresenter[] Children
    {
        get
        {
            return EmptyChildren;
        }
    }

    protected override void BeforeInitialize (HeroViewPresenterArgs args)
    {
    }

    protected override void Initialize(HeroViewPresenterArgs args)
    {
        if (!view)
        {
            logger.WarningFormatLazy ("hero view is null on `{0}'", name);
            return;
        }
        // Holds the current hero's bindings; assigning a new value disposes the old one, and tying
        // it to the GameObject releases everything on destroy.
        var heroDisposable = new SerialDisposable().AddTo (gameObject);
        args.Hero.Subscribe (heroObj => 
        {
            if (heroObj != null)
            {
                // Read once per hero; the attack handler below uses this captured model rather
                // than reading args.GameModel again.
                var gameModel = args.GameModel.Value;
                // Disposes the previous hero's bindings first, so they stop driving the view
                // before the new hero is shown.
                heroDisposable.Disposable = null;

                // The partner sprite starts hidden and is shown again by the partner bindings
                // below if this hero has one.
                view.HidePear();
                view.Show();

                var group = new CompositeDisposable ();

                // The normalized health is doubled before it reaches the view; for example 0.5
                // becomes 1.0.
                Health.NormalizedAsObsrevable (heroObj.Health, 1000)
                    .Select (x => x * 2) // 3バナーx2なら、横幅900pxで4/3の割合(70%)なのでx2にする
                    .Subscribe (x =>
                        view.SetHealth ((float)x))
                    .AddTo (group);

                // A hero that is already dead when bound gets OnDie(false), unlike the OnDie(true)
                // for a death observed live below.
                if (!heroObj.IsAlive.Value)
                {
                    view.OnDie (false);
                }

                // Pairwise emits only from the second value on, so the health at bind time
                // triggers nothing. Only a drop counts: a drop to a positive value plays damage,
                // and a drop to zero or below plays death. Rises are ignored.
                heroObj.Health.Current
                    .Pairwise ((old, new_) => new { old, new_ })
                    .Subscribe (x =>
                    {
                        if (x.new_ < x.old)
                        {
                            if (x.new_ > 0)
                            {
                                view.OnTakeDamage ();
                            }
                            else
                            {
                                view.OnDie (true);
                            }
                        }
                    })
                    .AddTo (group);

                // Grade changes become deltas and only increases call OnGradeUp; for example 3 to
                // 5 gives 2 and one call, while 5 to 4 gives -1 and none.
                heroObj.Grade
                    .Pairwise ((old, new_) => new_ - old)
                    .Where (x => 0 < x)
                    .Subscribe (x => view.OnGradeUp ())
                    .AddTo (group);
                
                heroObj.AttackTrigger
                    .Subscribe(_ => 
                    {
                        // The increase acts as a percentage bonus: 25 gives (100 + 25) * 0.01 =
                        // 1.25, which is passed to view.Attack.
                        var inc = gameModel.HeroTalentServices.AttackSpeedIncrease.Value;

                        view.Attack((float)((100.0 + inc) * 0.01));
                    })
                    .AddTo (group);
                
                // The model's Attack runs when the view reports a hit, so its effect lines up with
                // the animation rather than with the trigger.
                view.ObserveAttackHit()
                    .Subscribe(_ => 
                    {
                        heroObj.Attack();
                    })
                    .AddTo (group);

                heroObj.HeroPower.Slot.ActivateCommand
                    .Subscribe (_ =>
                        view.OnSkillActivated())
                    .AddTo(group);

                heroObj.ObserveFirstAid()
                    .Subscribe (_ =>
                        view.OnRevive()
                    )
                    .AddTo (group);
                
                // 継続で復活した時にビジュアルを復活させる
                args.GameModel.Value.ContinueModel.ObserveHeroRestored()
                .Subscribe(e => 
                {
                    // Only a restore of this hero from zero or less to positive health replays the
                    // revive visual.
                    if (e.Hero == heroObj && e.OldHealth <= 0 && 0 < e.NewHealth)
                        view.OnRevive ();
                })
                .AddTo(group);

                // パートナー
                var partners = new List<MonsterModel> ();
                // Buffer size 1 keeps the last signal, so the partnerChanged subscription made
                // after ForEachReactive still sees changes raised while existing monsters were
                // bound.
                var partnerChanged = new ReplaySubject<Unit> (1).AddTo (group);

                // Each monster is watched for a PartnerHeroId equal to this hero's item type id,
                // and DistinctUntilChanged stops repeated adds. The returned disposable removes
                // the monster and signals again when disposed.
                gameModel.MonsterInventory.Items
                    .ForEachReactive (monster => 
                    {
                        var monsterConnection = monster.PartnerHeroId
                            .Select (x => x == heroObj.ItemType.Id)
                            .DistinctUntilChanged()
                            .Subscribe (x => 
                            {
                                if (x)
                                {
                                    partners.Add (monster);
                                    partnerChanged.OnNext (Unit.Default);
                                }
                                else
                                {
                                    partners.Remove (monster);
                                    partnerChanged.OnNext (Unit.Default);
                                }
                            });
                        return Disposable.Create(() => 
                        {
                            monsterConnection.Dispose();
                            partners.Remove (monster);
                            partnerChanged.OnNext (Unit.Default);
                        });
                    })
                    .AddTo (group);

                partnerChanged
                    .Subscribe (_ => 
                    {
                        // Only the first partner in the list is shown, using its otomo_sprite
                        // entry, or an empty string when that entry is absent.
                        if (1 <= partners.Count)
                        {
                            var partner = partners [0];
                            var spriteFileName = (string)partner.ItemType.UserInfo.GetValueOrDefault("otomo_sprite", string.Empty);
                            view.ShowPear (spriteFileName);
                        }
                        else
                        {
                            view.HidePear ();
                        }
                    })
                    .AddTo (group);
                
                MessageBroker.Default.Receive<NewHeroEvent>()
                    .Subscribe (e =>
                    {
                        // NewHeroEvent is global, so it is filtered by item type id to play the
                        // effect only on the matching hero's view.
                        if (e.Hero.ItemType.Id == heroObj.ItemType.Id)
                        {
                            view.PlayAddHeroEffect();
                        }
                    })
                    .AddTo (group);

                // Handing the group to the SerialDisposable lets the next hero, or a null hero,
                // dispose all of these bindings together.
                heroDisposable.Disposable = StableCompositeDisposableReverse.Create(group);
            }
            else
            {
                // A null hero releases the previous bindings and hides the view.
                heroDisposable.Disposable = null;

                view.Hide();
            }
        })
        .AddTo(gameObject);
    }
}
