using UniRx;

public interface IConfirmDialogRequest
{
	string Message { get; }
	ConfirmDialogView.DialogBtnType DialogButtonType { get; }
	string YesButtonName { get; }
	string NoButtonName { get; }
	IDisposable Response(IObservable<bool> result);
}

public interface IPrestigeResultDialogRequest
{
	MonsterEggPair[] MonsterEggPairs { get; }
	string ManaFromEggs { get; }
	string ManaFromPrestige { get; }
	string TotalMana { get; }
	IDisposable Response(IObservable<Unit> close);
}

public interface IPartyDialogRequest
{
	PartyDialogModel Model { get; }
	IDisposable Response(IObservable<Unit> close, IObservable<string> name);
}
