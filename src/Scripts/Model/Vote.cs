/*
 * Tracks which voters currently agree, based on Vote messages received from a message broker. Each
 * subscriber to ObserveAgreedVotes gets its own table keyed by Voter. An agreeing vote adds or
 * replaces that voter's entry, a disagreeing vote removes it, and after every message the current
 * set of votes is emitted.
 */
using UniRx;
using System.Collections.Generic;
using System;

public class Vote
{
    object voter;
    bool agreed;

    public Vote(object voter, bool agreed)
    {
        this.agreed = agreed;
        this.voter = voter;
    }

    public object Voter
    {
        get { return voter; }
    }

    public bool IsAgreed
    {
        get { return agreed; }
    }
}

public static class VoteExtensions
{
    public static IObservable<IEnumerable<T>> ObserveAgreedVotes<T>(this IMessageBroker messageBroker)
        where T : Vote
    {
        return Observable.CreateWithState(messageBroker, (IMessageBroker broker, IObserver<IEnumerable<T>> observer) =>
        {
            var dict = new Dictionary<object, T>();

            // Starts with a value, so a new subscriber gets the empty set at once. Example: A
            // agrees, B agrees, A disagrees gives [], [A], [A, B], [B].
            var trigger = new BehaviorSubject<Unit>(Unit.Default);

            var voteSubscription = broker.Receive<T>()
                .Subscribe(vote =>
                {
                    if (vote.IsAgreed)
                    {
                        dict[vote.Voter] = vote;
                    }
                    else
                    {
                        dict.Remove(vote.Voter);
                    }

                    trigger.OnNext(Unit.Default);
                });

            var triggerSubscription = trigger.SubscribeWithState2(observer, dict, (x, obs, d) =>
            {
                // d.Values is a live view of the dictionary, not a copy, so a collection a
                // subscriber keeps will change with later votes.
                obs.OnNext(d.Values);
            }, (ex, obs, _) =>
            {
                obs.OnError(ex);
            }, (obs, _) =>
            {
                obs.OnCompleted();
            });

            // Disposing the subscription ends the broker subscription, the trigger and the trigger
            // subscription together.
            return StableCompositeDisposable.Create(trigger, voteSubscription, triggerSubscription);
        });
    }
}
