/*
 * Declares the IReward converter on top of the dynamic converter base. ConvertibleRewardAttribute
 * supplies it with a class name and the converter type for that name.
 */
using UnityEngine;
using System.Runtime.Remoting.Messaging;
using System;

public class RewardConverter : DynamicConverterBase<IReward, ConvertibleRewardAttribute>{
	public RewardConverter(IServiceProvider services) : base(services){
	}
}

public class ConvertibleRewardAttribute : Attribute, IDynamicConvertibleAttribute{
	string className;
	Type converterType;
	public ConvertibleRewardAttribute(string className, Type converterType){
		this.className = className;
		this.converterType = converterType;
	}
	public string ClassName{get{return this.className;}}
	public Type ConverterType{get{return this.converterType;}}
}
