// Stand-in for the NGUI-to-UniRx click bridge (namespace NguiTriggers): NGUI clicks arrive as an OnClick message on the object's components.
using UniRx;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace NguiTriggers
{
    public static class NguiTriggerExtensions
    {
        /// <summary>Fires when the GameObject is clicked (its components get OnClick); completes when it is destroyed.</summary>
        public static IObservable<Unit> OnClickAsObservable(this GameObject gameObject)
        {
            if (!gameObject) return Rx.Empty<Unit>();
            var trigger = gameObject.GetComponent<ObservableClickTrigger>() ?? gameObject.AddComponent<ObservableClickTrigger>();
            return trigger.OnClickAsObservable();
        }
    }

    sealed class ObservableClickTrigger : UniRx.Triggers.ObservableMessageTrigger
    {
        void OnClick() { Fire(); }
        internal IObservable<Unit> OnClickAsObservable() { return Observe(); }
    }
}
