/*
 * Describes a perk as a fixed set of values: id, skill, cost formula, product id and extra user
 * info. The nested Converter builds one from a dictionary, and converting back is not supported.
 */
using System.Collections.Generic;
using UniRx;
using System;

public class PerkType : IIdedObject{
	string id;
	ISkillType skill;
	IFormula cost;
	string productId;
	Dictionary<string,object> userInfo;

	public string Id{get{return this.id;}}
	public ISkillType Skill{get{return this.skill;}}
	public IFormula Cost{get{return this.cost;}}
	public string ProductId{get{return this.productId;}}
	public Dictionary<string,object> UserInfo{get{return this.userInfo;}}

	public PerkType(string id, ISkillType skill, IFormula cost, string productId, Dictionary<string,object> userInfo){
		this.id = id;
		this.skill = skill;
		this.cost = cost;
		this.productId = productId;
		this.userInfo = userInfo;
	}

	public class Converter : IValueConverter<object, PerkType>{
		public PerkType Convert (object value){
			var converter = new SkillTypeConverter ();
			// The cast throws if the value is not a string-keyed dictionary, and the id, skill and
			// cost keys must all be present. Only product_id and user_info may be missing.
			var source = (Dictionary<string, object>)value;

			var id = MyValueConverterProvider.Default.GetConverter<object, string> ().Convert (source ["id"]);
			var skill = converter.Convert (source["skill"]);
			var cost = FormulaConverter.Default.Convert(source ["cost"]);
			var productId = MyValueConverterProvider.Default.GetConverter<object,string>().Convert(source.GetValueOrDefault("product_id"));
			// A missing user_info becomes a new empty dictionary, so UserInfo is not null when the
			// key is absent.
			var userInfo = (Dictionary<string, object>)source.GetValueOrDefaultLazy("user_info", () => {return new Dictionary<string,object>();});

			return new PerkType(id, skill, cost, productId, userInfo);
		}

		public object ConvertBack (PerkType value){
			throw new System.NotSupportedException();
		}
	}
}
