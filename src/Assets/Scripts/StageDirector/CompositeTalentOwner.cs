/*
 * Merges the talents of every ITalentOwner held in this collection into one live talent list, and
 * acts as an ITalentOwner itself. The constructor attaches a per-owner callback and, inside it, a
 * per-talent callback. Each callback returns a Disposable that removes what it added, so removing
 * an owner takes its talents out of the merged list. CombineIntoTalentOwner wraps any read-only
 * reactive collection of owners and mirrors its items into such a composite.
 */
using System;
using UniRx;
using ScottGarland;
using Thing.Normal2D.Talent;
using Thing.Normal2D.Talent.UnityGameMasterpiece;
using UnityEngine;
using Common;
public class CompositeTalentOwner : ReactiveCollection<ITalentOwner>, IDisposable, ITalentOwner {
    private ReactiveCollection<ITalent> talents;
    private IDisposable forEachConnection;
    private bool isDisposed;

    public CompositeTalentOwner() {
        talents = new ReactiveCollection<ITalent>();
        // Stored so that Dispose can detach the per-owner callbacks; talents are added as owners
        // arrive and removed through the returned Disposable.
        forEachConnection = this.ForEachReactive<ITalentOwner>(owner => {
            IDisposable ownerConnection = owner.Talents.ForEachReactive<ITalent>(talent => {
                talents.Add(talent);
                return Disposable.Create(() => {
                    talents.Remove(talent);
                });
            });
            // Detaches from the owner's talent list first, so no more talents are added for it,
            // and then removes each talent the owner lists at that moment.
            return Disposable.Create(() => {
                ownerConnection.Dispose();
                foreach (ITalent talent in owner.Talents) {
                    talents.Remove(talent);
                }
            });
        });
    }

    public IReadOnlyReactiveCollection<ITalent> Talents {
        get { return talents; }
    }

    /// <summary>
    /// The isDisposed flag makes a repeated Dispose a no-op, so the null forEachConnection is never
    /// touched a second time.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if (isDisposed) {
            return;
        }
        isDisposed = true;
        forEachConnection.Dispose();
        forEachConnection = null;
        base.Dispose(disposing);
    }
}
public static class CompositeTalentOwnerExtensions {
    public static ITalentOwner CombineIntoTalentOwner<T>(this IReadOnlyReactiveCollection<T> source) where T : ITalentOwner {
        return new CombineIntoTalentOwnerImpl<T>(source);
    }

    public class CombineIntoTalentOwnerImpl<T> : CompositeTalentOwner where T : ITalentOwner {
        private IDisposable sourceConnection;
        private bool isDisposed;

        /// <summary>
        /// Each source item is added to this composite, which triggers the talent merging above;
        /// its Disposable removes the item again.
        /// </summary>
        public CombineIntoTalentOwnerImpl(IReadOnlyReactiveCollection<T> source) {
            sourceConnection = source.ForEachReactive<T>(x => {
                Add(x);
                return Disposable.Create(() => {
                    Remove(x);
                });
            });
        }

        /// <summary>
        /// Detaches from the source before the base class tears down the talent merging.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (isDisposed) {
                return;
            }
            isDisposed = true;
            sourceConnection.Dispose();
            sourceConnection = null;
            base.Dispose(disposing);
        }
    }
}
