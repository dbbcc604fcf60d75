/*
 * Keeps pending rewards as a reactive collection converted from the "rewards" list of the source
 * dictionary, creating that list if it is absent. Only Add raises ObserveAdd. Receive and
 * ReceiveAll apply rewards before removing them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using System;

public class RewardInbox{
	public IDictionary<string,object> Source{get{return this.source;}}
	public IReadOnlyReactiveCollection<IReward> Rewards{get{return this.list;}}
	protected IReactiveCollection<IReward> MutableRewards{get{return this.list;}}

	IDictionary<string,object> source;
	IReactiveCollection<IReward> list;

	Subject<IReward> add;

	public RewardInbox(Dictionary<string, object> source, IValueConverter<object, IReward> converter){
		this.source = source;

		var sourceProperty = source.ToReactiveDictionary ();
		list = ((IList<object>)sourceProperty.SetDefaultLazy<string,object>("rewards", () => {return new List<object>(); })).SelectReactiveCollection (converter);
	}

	public IObservable<IReward> ObserveAdd(){
		// Created lazily, so Add calls made before the first subscription are not announced.
		return this.add ?? (this.add = new Subject<IReward> ());
	}

	public IDisposable ForEachReactive(Func<IReward, IDisposable> disposableFactory){
		return this.list.ForEachReactive (disposableFactory);
	}

	public void Add(IReward reward){
		this.list.Add (reward);
		if (this.add != null){
			this.add.OnNext (reward);
		}
	}

	public bool Remove(IReward reward){
		return this.list.Remove (reward);
	}

	public void Clear(){
		this.list.Clear();
	}

	public bool Receive(IReward reward){
		for (int i = 0; i < this.list.Count; i++) {
			// Matches by reference, so only the first identical instance is applied and removed.
			// Returns false when the reward is not in the list.
			if(this.list[i] == reward){
				reward.Apply();
				this.list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	public void ReceiveAll(){
		// Every reward is applied first and the list is cleared only afterwards. If an Apply
		// throws, nothing is removed.
		foreach (var x in this.list) {
			x.Apply ();
		}
		this.list.Clear ();
	}
}
