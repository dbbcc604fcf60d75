/*
 * Debug IMGUI panel for prestige. Draw shows a button that runs the GameModel's prestige command,
 * the bonus texts pushed in by SetStageBonus and SetLevelBonus, and any pending prestige rewards
 * with a button to collect them. Show and Hide do nothing, so Draw renders whenever it is called.
 * It needs the GameModel that Start obtains asynchronously.
 */
using UniRx;
using UnityEngine;


public class PrestigeGui : PrestigeView
{
    GameModelContainer gameModelContainer;
    GameModel gameModel;

    /// <summary>
    /// Shown as N/A until text is supplied.
    /// </summary>
    string stageBonus = "N/A";
    string levelBonus = "N/A";

    public override void Show()
    {
    }

    public override void Hide()
    {
    }

    public override void SetStageBonus( string text )
    {
        stageBonus = text;
    }

    public override void SetLevelBonus( string text )
    {
        levelBonus = text;
    }

    public override IObservable<bool> ObserveResult()
    {
        // Returns a stream that never emits or completes.
        return Observable.Never<bool>();
    }

    public void Draw()
    {
        // Enabled from CanExecute's current value on each pass. Execute gets an observer that
        // ignores next, error and completion.
        using (GuiScope.Enabled(gameModel.Prestige.ActivateCommand.CanExecute.Value))
        using (GuiScope.Color(Color.yellow))
        {
            if (GUILayout.Button("転生する"))
            {
                gameModel.Prestige.ActivateCommand.Execute(Observer.Create<Unit>(_ => { }, _ => { }, () => { }));
            }
        }

        GUILayout.Label(string.Format("ステージボーナス: {0}マナ", stageBonus));
        GUILayout.Label(string.Format("レベルボーナス: {0}マナ", levelBonus));

        // The rewards section appears only while at least one reward is waiting.
        if (gameModel.PrestigeInbox.Rewards.Count >= 1)
        {
            GUILayout.Label("転生のリワード:");
            foreach (var item in gameModel.PrestigeInbox.Rewards)
            {
                GUILayout.Label(item.ToString());
            }

            if (GUILayout.Button("すべて受け取る"))
            {
                gameModel.PrestigeInbox.ReceiveAll();
            }
        }
    }

    void Start()
    {
        gameModelContainer = GameModelContainer.FindWithTag();
        gameModelContainer.Model.TakeNotNullOne().Subscribe(x => gameModel = x).AddTo(gameObject);
    }
}
