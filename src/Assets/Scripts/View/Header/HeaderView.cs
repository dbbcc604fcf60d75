/*
 * Abstract top header view. Presenters push preformatted coin, diamond, area and stage text,
 * switch the boss button between battle, leave and hidden, and drive the monster name, HP bar and
 * thumbnail. They subscribe to boss, settings, leaderboard and egg button streams.
 */
using UnityEngine;
using UniRx;

public abstract class HeaderView : MonoBehaviour
{
	public abstract void SetCoinNum (string numStr);
	public abstract void SetAreaName (string areaName);
	public abstract void SetStageName (string stageName);
	public abstract void SetDiamondNum (string numStr);
	public abstract void ShowBossBattleButton ();
	public abstract void ShowBossLeaveButton ();
	public abstract void HideBossButton ();
	public abstract void SetMonsterHpVisible (bool visible);
	public abstract void SetMonsterName (string name);
	public abstract void SetMonsterHp (float bar, string hpStr);
	public abstract void SetThumb (string resouceName);
	public abstract IObservable<Unit> ObserveBossButtonClick ();
	public abstract IObservable<Unit> ObserveSettingButtonClick ();
	public abstract IObservable<Unit> ObserveLeaderboardButtonClick ();
	public abstract IObservable<Unit> ObserveEggButtonClick ();
}
