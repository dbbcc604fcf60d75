/*
 * Owns a reactive talent collection, writable publicly but read-only through ITalentOwner.
 */
using UniRx;
using UnityEngine;

public class TalentContainer : DisposableBase, ITalentOwner
{
    ReactiveCollection<ITalent> talents;

    public TalentContainer() {
        // AddTo disposes the collection along with the container.
        talents = new ReactiveCollection<ITalent> ().AddTo (Disposables);
    }

    IReadOnlyReactiveCollection<ITalent> ITalentOwner.Talents => talents;
    public IReactiveCollection<ITalent> Talents => talents;
}
