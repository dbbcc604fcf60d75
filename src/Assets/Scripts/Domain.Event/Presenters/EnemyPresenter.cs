/*
 * Plays enemy animations from battle events: damage, boss attacks and death. It preloads the
 * prefabs for the coming round and shows each new spawn with a type and power taken from its tag
 * and the round.
 */
using UnityEngine;
using UniRx;
using System.Linq;

public class EnemyPresenter : GameModelPresenterBase {

	public EnemyView view;

	protected override System.IDisposable OnLoaded (GameModel model)
	{
		var disposable = new CompositeDisposable ();

		model.TapAttacker.ObserveAttack ()
			.Subscribe (_ => view.Damage ())
			.AddTo (disposable);

		MessageBroker.Default.Receive<GlareBloomAttackEvent> ()
			.Subscribe (_ => view.Damage ())
			.AddTo (disposable);

		model.BossAttacker.ObserveAttack ()
			.Subscribe (_ => view.Attack ())
			.AddTo (disposable);	

		model.BattleTarget.Health.IsAlive ()
			.ObserveTrueToFalse ()
			.Subscribe (_ => view.Death ())
			.AddTo (disposable);

		model.EnemyRespawner.EnemyIdsForCurrentRound
			.Subscribe (enemyIds =>
				{
				foreach(var enemyId in enemyIds)
					{
					var enemyType = model.EnemyTypeContainer.ItemsForIds[enemyId];
					view.Preload("Enemys/" + enemyType.Prefab);
					}
				})
			.AddTo(disposable);

		model.BattleTarget.SpawnInfo
			.Subscribe (info => {
				if(info == null){ return; }
				var enemy = model.EnemyTypeContainer.ItemsForIds[info.Id];
				// Power starts at 0.5 and rises 0.005 per round, capped at 1 from round 100. Round
				// 40 gives 0.7. That is a multiple of 5, so a boss there becomes a full Boss at
				// 0.91. At round 41 a boss becomes a MediumBoss at 0.705 × 1.1.
				var power = Mathf.Min( 0.5f + 0.5f * model.StageProgress.Round.Value / 100f, 1f );

				EnemyView.EnemyType type;

				if (info.Tag.StartsWith ("boss")) {
					if (model.StageProgress.Round.Value % 5 == 0) {
						type = EnemyView.EnemyType.Boss;
						power *= 1.3f;
					} else {
						type = EnemyView.EnemyType.MediumBoss;
						power *= 1.1f;
					}
				} else {
					type = EnemyView.EnemyType.Nomal;
				}
				var noSound = !model.Ticker.Enabled;
				view.Show ("Enemys/" + enemy.Prefab, type, power, noSound);
			})
			.AddTo (disposable);
		
		return disposable;
	}

}
