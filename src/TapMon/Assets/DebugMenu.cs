/*
 * Draws an immediate-mode debug menu with Unity's OnGUI that lets a tester load the game model,
 * edit its data and start the main scene. When the container has no model, only a load screen is
 * shown: it picks a clock mode, builds a ClockInfo for the container and can delete the saved data
 * file after a confirmation step. Once a model exists, wallet rows and a page switch appear, and
 * the page buttons also publish MessageBroker requests for the matching in-game panels. Talents
 * added here go both into the live model and into debugTalents, and LoadScene adds that list again
 * to the main scene's model once it appears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Assertions;
using UniRx;
using UniRx.Diagnostics;
using ScottGarland;

public class DebugMenu : MonoBehaviour
{
	/// <summary>
	/// Shared by every instance; its only users are LoadScene and the ad-test buttons on the Others
	/// page.
	/// </summary>
	private static readonly UniRx.Diagnostics.Logger logger = new UniRx.Diagnostics.Logger("DebugMenu");
	/// <summary>
	/// Each value selects one branch of the switch in OnGUI; Home draws the menu of buttons that
	/// move to the other pages.
	/// </summary>
	public enum Page
	{
		Home,
		Heroes,
		Monsters,
		Weapons,
		Eggs,
		Achievements,
		Perks,
		Drops,
		Gifts,
		Statistics,
		Prestige,
		Talents,
		Tutorials,
		Events,
		ConsumeLogs,
		Others
	}

	public GameModelContainer gameModelContainer;
	public PartyGui partyGui;
	public MonsterGui monsterGui;
	public WeaponListGui weaponListGui;
	public AchievementGui achievementGui;
	public PerkGui perkGui;
	public PrestigeGui prestigeGui;

	/// <summary>
	/// Read in every OnGUI pass, so a button that assigns it changes the drawn page from the next
	/// pass on.
	/// </summary>
	private Page page;
	private ClockType clockType;
	/// <summary>
	/// Index into clockOptions as returned by the selection grid: 0 is server, 1 is local, 2 is
	/// offline.
	/// </summary>
	private int clockOptionIndex;
	/// <summary>
	/// Counted in hours, per its label; used only when local time is chosen.
	/// </summary>
	private int localCurrentTimeOffset;
	/// <summary>
	/// Counted in seconds, per its label; copied into ClockInfo together with the offset.
	/// </summary>
	private int localFetchDelay;
	/// <summary>
	/// Two-step reset state: 0 shows the reset button, 1 shows the confirmation row; any other
	/// value draws neither.
	/// </summary>
	private int dataResetProgress;
	/// <summary>
	/// Holds the latest OfflineSimulatorEvent and stays null until one is published.
	/// </summary>
	private ReadOnlyReactiveProperty<OfflineSimulatorEvent> offlineSimulatorEvent;
	private bool showOfflineInfo;
	private string[] clockOptions = { "Server Time", "Local Time", "Offline" };
	/// <summary>
	/// Every talent added from the Talents page, kept so LoadScene can add them again to the main
	/// scene's model.
	/// </summary>
	private List<ITalent> debugTalents = new List<ITalent>();

	public Page CurrentPage
	{
		get { return page; }
		set { page = value; }
	}

	private void Awake()
	{
		// Makes failed Unity assertions throw instead of only logging them.
		Assert.raiseExceptions = true;
		KillAppOnException.Enable();
		// AddTo ties the subscription to this GameObject, so it is disposed when the object is
		// destroyed.
		offlineSimulatorEvent = MessageBroker.Default.Receive<OfflineSimulatorEvent>().ToReadOnlyReactivePropertySafe().AddTo(gameObject);
		// Both flags are set to false at every Awake, whatever an earlier run left in PlayerPrefs.
		PlayerPrefsHelper.SetBool("force_purchase_crash", false);
		PlayerPrefsHelper.SetBool("force_diamond_sync_crash", false);
	}

	private void Start()
	{
		// Runs once with whatever clockInfo the container already has; the load button later calls
		// it again after replacing clockInfo.
		gameModelContainer.CreateModel();
	}

	private Vector2 scrollPos = Vector2.zero;

	/// <summary>
	/// Display labels paired by index with fairyGiftTypes; the loop on the Others page reads both
	/// arrays with the same index, so they must keep the same length and order.
	/// </summary>
	private string[] fairyGiftTypeNames = new string[]
	{
		"ランダム",
		"ゴールド",
		"ゴールド (動画あり)",
		"ダイアモンド",
		"ダイアモンド (動画あり)",
		"マナ (動画あり)",
		"ルーン (動画あり)",
		"グレアブルーム",
		"デッドリーチョップ",
		"精霊の詩",
		"キュアエトワール",
		"レージングパワー",
		"ゴールドスティール",
	};
	/// <summary>
	/// Values written to the "fairy_gift" PlayerPrefs key, one for each label in
	/// fairyGiftTypeNames.
	/// </summary>
	private string[] fairyGiftTypes = new string[]
	{
		"",
		"gold",
		"gold_with_video",
		"diamonds",
		"diamonds_with_video",
		"mana_with_video",
		"runes_with_video",
		"skill_glare_bloom",
		"skill_deadly_chop",
		"skill_song_of_spirits",
		"skill_cure_etoile",
		"skill_raging_power",
		"skill_gold_steel",
	};
	private string[] eventSimulatorModeNames = new string[]
	{
		"なし",
		"イベント未開始",
		"プレイヤー参加可",
		"結果待ち",
		"報酬受取可能",
	};
	private string[] eventSimulatorModes = new string[]
	{
		"",
		"not_started",
		"can_participate",
		"waiting_for_result",
		"can_receive_rewards",
	};

	private void OnGUI()
	{
		// The layout is designed for a 480-unit-high screen. Example: on a 960-pixel-high screen
		// scale is 2, so the area below is Screen.width / 2 units wide and still fills the screen
		// after the matrix doubles it.
		var scale = Screen.height / 480f;
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * scale);
		// Read once per pass. After this point it is only used on the loaded path, which starts
		// after the null check below.
		var model = gameModelContainer.Model.Value;

		using (GuiScope.Area(new Rect(0.0f, 0.0f, Screen.width / scale, Screen.height / scale)))
		using (GuiScope.ScrollView(ref scrollPos))
		{
			GUILayout.Label("デバッグメニュー");

			// Load screen: it returns at the end of this block, so nothing below runs while there
			// is no model.
			if (gameModelContainer.Model.Value == null)
			{
				// Three columns put all clock options on one row; the chosen index sets clockType
				// on every pass.
				clockOptionIndex = GUILayout.SelectionGrid(clockOptionIndex, clockOptions, 3, "Toggle");
				if (clockOptionIndex == 0)
				{
					clockType = ClockType.Server;
				}
				else if (clockOptionIndex == 1)
				{
					clockType = ClockType.Local;
					using (GuiScope.Horizontal())
					{
						// The format shows a sign on both sides of zero; with two sections, zero
						// uses the first one. Example: 3 shows "+3", -2 shows "-2", 0 shows "+0".
						GUILayout.Label(String.Format("時刻オフセット{0:+0;-0}時間", localCurrentTimeOffset));
						if (GUILayout.Button("+"))
							++localCurrentTimeOffset;
						if (GUILayout.Button("-"))
							--localCurrentTimeOffset;
					}
					using (GuiScope.Horizontal())
					{
						GUILayout.Label(String.Format("初期化ディレイ{0:+0;-0}秒", localFetchDelay));
						if (GUILayout.Button("+"))
							++localFetchDelay;
						if (GUILayout.Button("-"))
							--localFetchDelay;
					}
				}
				else if (clockOptionIndex == 2)
				{
					clockType = ClockType.Offline;
				}

				if (GUILayout.Button("ロード"))
				{
					// The clock settings reach the model only through this object, so changing the
					// fields without pressing load has no effect.
					gameModelContainer.clockInfo = new ClockInfo
					{
						ClockType = clockType,
						LocalCurrentTimeOffset = localCurrentTimeOffset,
						LocalFetchDelay = localFetchDelay,
					};
					gameModelContainer.CreateModel();
				}

				// The reset buttons are disabled when this file does not exist, so File.Delete is
				// only reachable while the file is present.
				var dataFilePath = Path.Combine(Application.persistentDataPath, "game_model");
				using (GuiScope.Enabled(File.Exists(dataFilePath)))
				{
					switch (dataResetProgress)
					{
						case 0:
							using (GuiScope.Color(Color.yellow))
							{
								if (GUILayout.Button("データリセット"))
								{
									// The first press only moves to the confirmation row; nothing
									// is deleted yet.
									dataResetProgress = 1;
								}
							}
							break;
						case 1:
							GUILayout.Label("データを完全に消去しますか？");
							using (GuiScope.Horizontal())
							{
								if (GUILayout.Button("キャンセル"))
									dataResetProgress = 0;
								using (GuiScope.Color(Color.yellow))
								{
									if (GUILayout.Button("消去"))
									{
										// Both delete and cancel return to state 0, so a second
										// reset needs both steps again.
										File.Delete(dataFilePath);
										dataResetProgress = 0;
									}
								}
							}
							break;
					}
				}
				return;
			}
			// The toggle is drawn from the current value and written back on every pass.
			model.Ticker.Enabled = GUILayout.Toggle(model.Ticker.Enabled, "再生");
			// Gold is the only currency here that uses a BigInteger wallet; the other three use
			// int wallets.
			DrawWallet<Gold, Gold.Factory>("ゴールド", model.MoneyInventory.GoldWallet);
			DrawIntWallet<Diamond, Diamond.FreeDiamondFactory>("ダイア", model.MoneyInventory.DiamondWallet);
			DrawIntWallet<Mana, Mana.Factory>("マナ", model.MoneyInventory.ManaWallet);
			DrawIntWallet<TapMonster.Rune, TapMonster.Rune.Factory>("ルーン", model.MoneyInventory.RuneWallet);


			switch (page)
			{
				case Page.Home:
					// The color scope covers only the start button that follows.
					using (GuiScope.Color(Color.green))
						if (GUILayout.Button("シーンを開始"))
						{
							// The battle target is set on this scene's model before the scene
							// change that LoadScene performs.
							gameModelContainer.Model.Value.BattleTarget.TargetType.Value = BattleTargetType.Normal;
							// ToObservable turns the coroutine into an observable; Subscribe
							// starts it, and without the subscription it would not run.
							LoadScene().ToObservable().Subscribe();
						}
					if (GUILayout.Button("ヒーロー >"))
					{
						// Each page button that has an in-game panel also publishes a request to
						// open it; the back buttons publish FooterButtonType.None.
						MessageBroker.Default.Publish(new FooterButtonClickMessage(FooterButtonType.Heroes));
						page = Page.Heroes;
					}
					using (GuiScope.Horizontal())
					{
						if (GUILayout.Button("モンスター >"))
						{
							MessageBroker.Default.Publish(new FooterButtonClickMessage(FooterButtonType.Monsters));
							page = Page.Monsters;
						}
						if (GUILayout.Button("装備 >"))
						{
							MessageBroker.Default.Publish(WeaponListViewRequest.Default);
							page = Page.Weapons;
						}
					}
					using (GuiScope.Horizontal())
					{
						if (GUILayout.Button("アチーブメント >"))
						{
							MessageBroker.Default.Publish(new FooterButtonClickMessage(FooterButtonType.Achievements));
							page = Page.Achievements;
						}
						if (GUILayout.Button("パーク >"))
						{
							MessageBroker.Default.Publish(new FooterButtonClickMessage(FooterButtonType.Perks));
							page = Page.Perks;
						}
						if (GUILayout.Button("卵 >"))
						{
							page = Page.Eggs;
						}
					}
					using (GuiScope.Horizontal())
					{
						if (GUILayout.Button("ドロップ >"))
						{
							page = Page.Drops;
						}
						if (GUILayout.Button("ギフト >"))
						{
							page = Page.Gifts;
						}
					}
					using (GuiScope.Horizontal())
					{
						if (GUILayout.Button("統計 >"))
						{
							page = Page.Statistics;
						}
						if (GUILayout.Button("タレント >"))
						{
							page = Page.Talents;
						}
						if (GUILayout.Button("転生 >"))
						{
							// Publishes the prestige view request but leaves page unchanged;
							// nothing in this class sets page to Prestige, so that case is reached
							// only through the CurrentPage setter.
							MessageBroker.Default.Publish(PrestigeViewRequest.Default);
						}
					}
					using (GuiScope.Horizontal())
					{
						if (GUILayout.Button("チュートリアル >"))
						{
							page = Page.Tutorials;
						}
						if (GUILayout.Button("イベント >"))
						{
							page = Page.Events;
						}
					}
					using (GuiScope.Horizontal())
					{
						if (GUILayout.Button("消費ログ >"))
						{
							page = Page.ConsumeLogs;
						}
						if (GUILayout.Button("その他 >"))
						{
							page = Page.Others;
						}
					}
					if (GUILayout.Button("アンロード (※データは消えません)"))
					{
						// With the model gone, the next pass takes the load-screen branch.
						gameModelContainer.DestroyModel();
					}
					using (GuiScope.Horizontal())
					{
						var messages = new List<string>();
						GUILayout.Label(String.Join(";", messages.ToArray()));
					}
					// Shown only after at least one offline simulation event has arrived since
					// Awake.
					if (offlineSimulatorEvent.Value != null)
					{
						showOfflineInfo = GUILayout.Toggle(showOfflineInfo, "オフラインデータを表示");
						if (showOfflineInfo)
						{
							GUILayout.Label(String.Format("経過時間={0}", offlineSimulatorEvent.Value.ElapsedTime));
							GUILayout.Label(String.Format("自然回復量=+{0}", offlineSimulatorEvent.Value.RegenerationAmount));
							GUILayout.Label(String.Format("オフラインゴールド=+{0}={1}", offlineSimulatorEvent.Value.GoldAmount, offlineSimulatorEvent.Value.GoldDetail()));
						}
					}
					break;

				case Page.Heroes:
					if (GUILayout.Button("< 戻る"))
					{
						MessageBroker.Default.Publish(new FooterButtonClickMessage(FooterButtonType.None));
						page = Page.Home;
					}
					partyGui.Draw();
					break;

				case Page.Monsters:
					if (GUILayout.Button("< 戻る"))
					{
						MessageBroker.Default.Publish(new FooterButtonClickMessage(FooterButtonType.None));
						page = Page.Home;
					}
					monsterGui.Draw();
					break;

				case Page.Weapons:
					if (GUILayout.Button("< 戻る"))
					{
						MessageBroker.Default.Publish(new FooterButtonClickMessage(FooterButtonType.None));
						page = Page.Home;
					}
					weaponListGui.Draw();
					break;

				case Page.Achievements:
					if (GUILayout.Button("< 戻る"))
					{
						MessageBroker.Default.Publish(new FooterButtonClickMessage(FooterButtonType.None));
						page = Page.Home;
					}
					achievementGui.Draw();
					break;

				case Page.Perks:
					if (GUILayout.Button("< 戻る"))
					{
						MessageBroker.Default.Publish(new FooterButtonClickMessage(FooterButtonType.None));
						page = Page.Home;
					}
					perkGui.Draw();
					break;

				case Page.Eggs:
					if (GUILayout.Button("< 戻る"))
					{
						page = Page.Home;
					}
					// Lists every egg id known to the provider, including ids the player has none
					// of; DrawEgg handles both cases.
					foreach (var eggId in model.EggTypeProvider.AllIds())
					{
						DrawEgg(eggId);
					}
					break;

				case Page.Drops:
					if (GUILayout.Button("< 戻る"))
					{
						page = Page.Home;
					}
					// Rewards are drawn with ToString until ReceiveAll is pressed.
					foreach (var reward in model.DropInbox.Rewards)
					{
						GUILayout.Label(reward.ToString());
					}
					if (GUILayout.Button("Receive All"))
					{
						model.DropInbox.ReceiveAll();
					}
					break;

				case Page.Gifts:
					if (GUILayout.Button("< 戻る"))
					{
						page = Page.Home;
					}
					foreach (var reward in model.GiftInbox.Rewards)
					{
						GUILayout.Label(reward.ToString());
					}
					if (GUILayout.Button("Receive All"))
					{
						model.GiftInbox.ReceiveAll();
					}
					break;

				case Page.Statistics:
					if (GUILayout.Button("< 戻る"))
					{
						page = Page.Home;
					}
					GUILayout.Label(String.Format("Enemy HP: {0}", model.Enemy.Health.Current.Value));
					GUILayout.Label(String.Format("Tap Count: {0}", model.Statistics.TapCount.Value));
					GUILayout.Label(String.Format("Tap Damage: {0}", model.TapAttacker.Damage.Value));
					GUILayout.Label(String.Format("Critical Chance: {0}", model.TapAttacker.CriticalChance.Value));
					GUILayout.Label(String.Format("Critical Multiplier: {0}", model.TapAttacker.CriticalMultiplier.Value));
					break;

				case Page.Prestige:
					if (GUILayout.Button("< 戻る"))
					{
						page = Page.Home;
					}
					prestigeGui.Draw();
					break;

				case Page.Talents:
					if (GUILayout.Button("< 戻る"))
					{
						page = Page.Home;
					}
					GUILayout.Label("※ここでのタレント設定は\nアプリを終了すると消滅します。");
					// Each row shows the current total for its talent type and adds a new talent
					// of +1, +10 or +100 on a press; see DrawTalentOfDouble.
					DrawTalentOfDouble<Talents.IncreaseAllDamageParty>("全体ダメージ(パーティ)+{0}%", x => new Talents.IncreaseAllDamageParty(x));
					DrawTalentOfDouble<Talents.IncreaseAllDamageOtomo>("全体ダメージ(おとも)+{0}%", x => new Talents.IncreaseAllDamageOtomo(x));
					DrawTalentOfDouble<Talents.IncreaseCriticalChance>("クリティカル率+{0} pt", x => new Talents.IncreaseCriticalChance(x));
					DrawTalentOfDouble<Talents.IncreaseCriticalMultiplier>("クリティカル倍率+{0}%", x => new Talents.IncreaseCriticalMultiplier(x));
					DrawTalentOfDouble<Talents.IncreaseAllHeroRegeneration>("自然回復量+{0}%", x => new Talents.IncreaseAllHeroRegeneration(x));
					DrawTalentOfDouble<Talents.IncreaseDamageVsBoss>("ボスへのダメージ+{0}%", x => new Talents.IncreaseDamageVsBoss(x));
					DrawTalentOfDouble<Talents.IncreaseZakoGoldParty>("雑魚ゴールド(パーティ)+{0}%", x => new Talents.IncreaseZakoGoldParty(x));
					DrawTalentOfDouble<Talents.IncreaseZakoGoldOtomo>("雑魚ゴールド(おとも)+{0}%", x => new Talents.IncreaseZakoGoldOtomo(x));
					DrawTalentOfDouble<Talents.IncreaseTreasureGoldParty>("トレジャーゴールド(パーティ)+{0}%", x => new Talents.IncreaseTreasureGoldParty(x));
					DrawTalentOfDouble<Talents.IncreaseTreasureGoldOtomo>("トレジャーゴールド(おとも)+{0}%", x => new Talents.IncreaseTreasureGoldOtomo(x));
					DrawTalentOfDouble<Talents.IncreaseBossGoldParty>("ボスゴールド(パーティ)+{0}%", x => new Talents.IncreaseBossGoldParty(x));
					DrawTalentOfDouble<Talents.IncreaseBossGoldOtomo>("ボスゴールド(おとも)+{0}%", x => new Talents.IncreaseBossGoldOtomo(x));
					DrawTalentOfDouble<Talents.IncreaseManaFromPrestige>("孵化で得られるマナ+{0}%", x => new Talents.IncreaseManaFromPrestige(x));
					DrawTalentOfDouble<Talents.DecreaseBossHealth>("ボスHP-{0}%", x => new Talents.DecreaseBossHealth(x));
					DrawTalentOfDouble<Talents.DecreaseAllHeroCost>("ヒーローコスト-{0}%", x => new Talents.DecreaseAllHeroCost(x));
					DrawTalentOfDouble<Talents.DecreaseAllHeroRespawnTime>("ヒーロー蘇生時間-{0}%", x => new Talents.DecreaseAllHeroRespawnTime(x));
					// The predicate filters by HeroId so that the takuto and mary rows of the same
					// talent type show separate totals. Rows without a predicate total every
					// talent of their type, whatever its hero.
					DrawTalentOfDouble<Talents.DecreaseHeroPowerCooldown>("タクトのスキルクールダウン-{0}%", x => new Talents.DecreaseHeroPowerCooldown(new ReactiveProperty<string>("hero_takuto"), x), x => x.HeroId == "hero_takuto");
					DrawTalentOfDouble<Talents.IncreaseHeroPowerDuration>("マリーのスキル継続時間+{0}%", x => new Talents.IncreaseHeroPowerDuration(new ReactiveProperty<string>("hero_mary"), x), x => x.HeroId == "hero_mary");
					DrawTalentOfDouble<Talents.DecreaseHeroPowerCooldown>("マリーのスキルクールダウン-{0}%", x => new Talents.DecreaseHeroPowerCooldown(new ReactiveProperty<string>("hero_mary"), x), x => x.HeroId == "hero_mary");
					DrawTalentOfDouble<Talents.IncreaseTapDamageByHeroDamage>("マリーの攻撃力{0}%をタップダメージに加算", x => new Talents.IncreaseTapDamageByHeroDamage(new ReactiveProperty<string>("hero_mary"), x));
					DrawTalentOfDouble<Talents.IncreaseHeroRegeneration>("マリーの自然回復力+{0}%", x => new Talents.IncreaseHeroRegeneration(new ReactiveProperty<string>("hero_mary"), x));
					DrawTalentOfDouble<Talents.DecreaseBossDamageOnHero>("タクトのボスから被ダメ-{0}%", x => new Talents.DecreaseBossDamageOnHero(new ReactiveProperty<string>("hero_takuto"), x), x => x.HeroId == "hero_takuto");
					// The int version takes no predicate and always totals every talent of its
					// type.
					DrawTalentOfInt<Talents.DecreaseWavesPerRound>("1ラウンドのウェーブ数-{0}", x => new Talents.DecreaseWavesPerRound(x));
					break;

				case Page.Tutorials:
					if (GUILayout.Button("< 戻る"))
					{
						page = Page.Home;
					}
					foreach (var item in model.TutorialInventory.Items)
					{
						// Each tutorial flag is written back from its toggle on every pass, so a
						// click changes the model at once.
						item.IsCompleted.Value = GUILayout.Toggle(item.IsCompleted.Value, item.ItemType.Id);
					}
					if (GUILayout.Button("すべてのチュートリアルを完了する"))
					{
						foreach (var item in model.TutorialInventory.Items)
						{
							item.IsCompleted.Value = true;
						}
					}
					break;

				case Page.Events:
					if (GUILayout.Button("< 戻る"))
					{
						page = Page.Home;
					}
					if (GUILayout.Button("すべてのイベントをリセット"))
					{
						// Resets the retry count, submitted flag and completed flag of every event
						// in the inventory.
						foreach (var eventModel in model.EventInventory.Items)
						{
							eventModel.RetryCount.Value = 0;
							eventModel.IsSubmitted.Value = false;
							eventModel.IsCompleted.Value = false;
						}
					}
					break;

				case Page.ConsumeLogs:
					if (GUILayout.Button("< 戻る"))
					{
						page = Page.Home;
					}
					GUILayout.Label("ローカル");
					// Lists the amount of each diamond consumption record kept in the local model.
					foreach (var record in model.DiamondConsumer.Records)
					{
						GUILayout.Label(String.Format("* amount={0}", record.Amount));
					}
					break;

				case Page.Others:
					if (GUILayout.Button("< 戻る"))
					{
						page = Page.Home;
					}
					GUILayout.Label("URL: " + UrlReceiver.Current.LastUrl.Value);
					GUILayout.Label("Installed: " + PlayerPrefsHelper.GetBool("installed"));
					{
						// The diamond wallet keeps purchased, free and virtual amounts apart; this
						// block edits the first two and only shows the third.
						var wallet = model.MoneyInventory.DiamondWallet;
						using (GuiScope.Horizontal())
						{
							GUILayout.Label(String.Format("{0}: {1}", "有償ダイア", NumberFormatter.ToString(wallet.Amount.PurchasedAmount)));
							if (GUILayout.Button("C"))
							{
								wallet.SetAmount(Diamond.CreatePurchasedDiamonds(0));
							}
							if (GUILayout.Button("+1"))
							{
								wallet.Add(Diamond.CreatePurchasedDiamonds(1));
							}
							if (GUILayout.Button("+1000"))
							{
								wallet.Add(Diamond.CreatePurchasedDiamonds(1000));
							}
						}
						using (GuiScope.Horizontal())
						{
							GUILayout.Label(String.Format("{0}: {1}", "無償ダイア", NumberFormatter.ToString(wallet.Amount.FreeAmount)));
							if (GUILayout.Button("C"))
							{
								wallet.SetAmount(Diamond.CreateFreeDiamonds(0));
							}
							if (GUILayout.Button("+1"))
							{
								wallet.Add(Diamond.CreateFreeDiamonds(1));
							}
							if (GUILayout.Button("+1000"))
							{
								wallet.Add(Diamond.CreateFreeDiamonds(1000));
							}
						}
						GUILayout.Label(String.Format("{0}: {1}", "仮想ダイア", NumberFormatter.ToString(model.MoneyInventory.DiamondWallet.Amount.VirtualAmount)));
					}
					// The wave total in the label is fixed text, not read from the model.
					GUILayout.Label(String.Format("ラウンド {0}, ウェーブ {1}/10",
						model.StageProgress.Round.Value,
						model.StageProgress.Wave.Value
					));
					using (GuiScope.Horizontal())
					{
						var progress = model.StageProgress;
						if (GUILayout.Button("リセット"))
						{
							// A new RoundInfo is built from the chosen round and the current wave,
							// so every button here keeps the wave. Example: round 5, wave 3 with
							// "+10" gives round 15, wave 3.
							progress.RoundInfo.Value = new RoundInfo(1, progress.Wave.Value);
						}
						if (GUILayout.Button("+1"))
						{
							progress.RoundInfo.Value = new RoundInfo(progress.Round.Value + 1, progress.Wave.Value);
						}
						if (GUILayout.Button("+10"))
						{
							progress.RoundInfo.Value = new RoundInfo(progress.Round.Value + 10, progress.Wave.Value);
						}
						if (GUILayout.Button("+100"))
						{
							progress.RoundInfo.Value = new RoundInfo(progress.Round.Value + 100, progress.Wave.Value);
						}
					}
					if (GUILayout.Button("Adfurikun Interstitial"))
					{
						// Looks up the ad helpers by GameObject name; GameObject.Find returns null
						// when no such object is in the scene.
						GameObject.Find("AdfurikunUtility").GetComponent<AdfurikunUtilityUser>().ShowInterstitial();
					}
					if (GUILayout.Button("Adfurikun MovieRewared"))
					{
						// Only logs when the observable emits; the result value is not used.
						GameObject.Find("AdfurikunMovieRewardUtilityUser").GetComponent<AdfurikunMovieRewardUtilityUser>().PlayAsync().Subscribe(_ =>
						{
							logger.Log("AdfurikunMovieRewardUtility PlayAsync");
						});
					}
					if (GUILayout.Button("Applovin Interstitial"))
					{
						GameObject.Find("Applovin").GetComponentInChildren<ApplovinInterstitial>().Show();
					}
					if (GUILayout.Button("Applovin Video"))
					{
						GameObject.Find("Applovin").GetComponentInChildren<ApplovinVideo>().PlayAsync().Subscribe(result =>
						{
							logger.Log("ApplovinVideo PlayAsync");
						});
					}
					if (GUILayout.Button("Video Helper"))
					{
						VideoAdHelper.PlayVideoAsync().Subscribe(_ =>
						{
							logger.Log("VideoHelper PlayAsync");
						});
					}
					if (GUILayout.Button("お問い合わせ"))
					{
						Inquiry.OpenMailer(model.User.UserId.Value);
					}
					GUILayout.Label("妖精ギフト:");
					// The toggles act as radio buttons: each is checked when the stored value
					// equals its type, and clicking one stores its type. Example: a stored "gold"
					// checks only index 1. Clicking a checked toggle returns false, so nothing is
					// written and the choice stays.
					for (int i = 0; i < fairyGiftTypeNames.Length; ++i)
					{
						bool choice = GUILayout.Toggle(
							PlayerPrefs.GetString("fairy_gift") == fairyGiftTypes[i],
							fairyGiftTypeNames[i]
						);
						if (choice)
						{
							PlayerPrefs.SetString("fairy_gift", fairyGiftTypes[i]);
						}
					}
					break;
			}
		}
	}

	/// <summary>
	/// Draws one BigInteger wallet row. A new factory is built on each press through the new()
	/// constraint, and C sets the amount to zero while the other two buttons add to it.
	/// </summary>
	private void DrawWallet<TCurrency, TCurrencyFactory>(string label, IWallet<TCurrency> wallet)
		where TCurrency : ICurrency<BigInteger>
		where TCurrencyFactory : ICurrencyFactory<BigInteger, TCurrency>, new()
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label(String.Format("{0}: {1}", label, NumberFormatter.ToString(wallet.Amount.Value)));
		if (GUILayout.Button("C"))
		{
			wallet.SetAmount(new TCurrencyFactory().CreateCurrency(0));
		}
		if (GUILayout.Button("+1AA"))
		{
			// Adds 1000 to the wallet.
			wallet.Add(new TCurrencyFactory().CreateCurrency(1000));
		}
		if (GUILayout.Button("+1ZZ"))
		{
			// Adds a very large amount parsed from a decimal string, well beyond any int range.
			wallet.Add(new TCurrencyFactory().CreateCurrency(new BigInteger("1000000000000000000000000000000000000000000000000000000000000000000000000000000")));
		}
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Same row as DrawWallet for int wallets: C sets the amount to zero, the others add 1 or 1000.
	/// </summary>
	private void DrawIntWallet<TCurrency, TCurrencyFactory>(string label, IWallet<TCurrency> wallet)
		where TCurrency : ICurrency<int>
		where TCurrencyFactory : ICurrencyFactory<int, TCurrency>, new()
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label(String.Format("{0}: {1}", label, NumberFormatter.ToString(wallet.Amount.Value)));
		if (GUILayout.Button("C"))
		{
			wallet.SetAmount(new TCurrencyFactory().CreateCurrency(0));
		}
		if (GUILayout.Button("+1"))
		{
			wallet.Add(new TCurrencyFactory().CreateCurrency(1));
		}
		if (GUILayout.Button("+1000"))
		{
			wallet.Add(new TCurrencyFactory().CreateCurrency(1000));
		}
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Draws one egg row. The inventory holds only eggs the player has, so a missing id shows x0
	/// and offers only "+".
	/// </summary>
	private void DrawEgg(string eggId)
	{
		EggModel eggModel;
		if (gameModelContainer.Model.Value.EggInventory.ItemsForIds.TryGetValue(eggId, out eggModel))
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label(String.Format("{0} x{1}", eggId, eggModel.Count.Value));
			if (GUILayout.Button("+"))
			{
				// IncrementEgg takes the egg type from the provider rather than an existing
				// inventory entry, so it also works for the x0 case.
				var eggType = gameModelContainer.Model.Value.EggTypeProvider.Get(eggId);
				gameModelContainer.Model.Value.EggInventory.IncrementEgg(eggType);
			}
			if (GUILayout.Button("Hatch"))
			{
				var rewards = new List<IReward>();
				// HatchEgg only fills the rewards list; the rewards take effect through the Apply
				// loop that follows.
				gameModelContainer.Model.Value.EggHatchery.HatchEgg(eggModel.ItemType, rewards);
				foreach (var reward in rewards)
				{
					reward.Apply();
				}
			}
			GUILayout.EndHorizontal();
		}
		else
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label(String.Format("{0} x0", eggId));
			if (GUILayout.Button("+"))
			{
				var eggType = gameModelContainer.Model.Value.EggTypeProvider.Get(eggId);
				gameModelContainer.Model.Value.EggInventory.IncrementEgg(eggType);
			}
			GUILayout.EndHorizontal();
		}
	}

	/// <summary>
	/// Overload that accepts every talent of type T when computing the shown total.
	/// </summary>
	private void DrawTalentOfDouble<T>(string format, Func<IReadOnlyReactiveProperty<double>, T> talentFactory) where T : IScalarTalent<double>
	{
		DrawTalentOfDouble(format, talentFactory, x => true);
	}

	private void DrawTalentOfDouble<T>(string format, Func<IReadOnlyReactiveProperty<double>, T> talentFactory, Func<T, bool> predicate) where T : IScalarTalent<double>
	{
		GUILayout.BeginHorizontal();
		// The format gets the summed value of all matching talents in the model. Example: after
		// pressing +10 and then +1, the label shows 11 in place of {0}.
		GUILayout.Label(String.Format(format, ScalarTalent.SumTalentsOfDouble<T>(gameModelContainer.Model.Value, predicate)));
		if (GUILayout.Button("+1"))
		{
			// Each press creates a new talent with a constant value. It goes into the live model's
			// container and into debugTalents, which LoadScene adds again in the main scene.
			var talent = talentFactory(1.0.ToConstantProperty());
			gameModelContainer.Model.Value.TalentContainer.Talents.Add(talent);
			debugTalents.Add(talent);
		}
		if (GUILayout.Button("+10"))
		{
			var talent = talentFactory(10.0.ToConstantProperty());
			gameModelContainer.Model.Value.TalentContainer.Talents.Add(talent);
			debugTalents.Add(talent);
		}
		if (GUILayout.Button("+100"))
		{
			var talent = talentFactory(100.0.ToConstantProperty());
			gameModelContainer.Model.Value.TalentContainer.Talents.Add(talent);
			debugTalents.Add(talent);
		}
		GUILayout.EndHorizontal();
	}

	private void DrawTalentOfInt<T>(string format, Func<IReadOnlyReactiveProperty<int>, T> talentFactory) where T : IScalarTalent<int>
	{
		GUILayout.BeginHorizontal();
		// Totals every talent of type T in the model, with no predicate.
		GUILayout.Label(String.Format(format, ScalarTalent.SumTalentsOfInt<T>(gameModelContainer.Model.Value)));
		if (GUILayout.Button("+1"))
		{
			var talent = talentFactory(1.ToConstantProperty());
			gameModelContainer.Model.Value.TalentContainer.Talents.Add(talent);
			debugTalents.Add(talent);
		}
		if (GUILayout.Button("+10"))
		{
			var talent = talentFactory(10.ToConstantProperty());
			gameModelContainer.Model.Value.TalentContainer.Talents.Add(talent);
			debugTalents.Add(talent);
		}
		if (GUILayout.Button("+100"))
		{
			var talent = talentFactory(100.ToConstantProperty());
			gameModelContainer.Model.Value.TalentContainer.Talents.Add(talent);
			debugTalents.Add(talent);
		}
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Coroutine run by the "scene start" button; it carries the clock settings and debug talents
	/// into the newly loaded scene.
	/// </summary>
	private IEnumerator LoadScene()
	{
		// Captured before the load, because the default single-mode load unloads the current scene
		// along with this container.
		var clockInfo = gameModelContainer.clockInfo;
		logger.Log("close");
		yield return SceneManager.LoadSceneAsync("TapMon");
		// Created after the load so that the object lives in the new scene.
		new GameObject("GoToDebugMenuGui", typeof(GoToDebugMenuGui));
		logger.Log("copy clock info");
		// The main scene's container is found by tag and must exist, or GetComponent is called on
		// null.
		var mainSceneContainer = GameObject.FindWithTag("GameModelContainer").GetComponent<GameModelContainer>();
		mainSceneContainer.clockInfo = clockInfo;
		// Waits for the first non-null model and then adds every debug talent once, so the talents
		// apply even if the model is created after this point.
		mainSceneContainer.Model.TakeNotNullOne().Subscribe(model =>
		{
			foreach (var talent in debugTalents)
			{
				model.TalentContainer.Talents.Add(talent);
			}
		});
	}
}
