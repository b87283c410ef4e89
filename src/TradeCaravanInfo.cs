/*
 * Building data that names TradeCaravanCC as the component instantiated for a trade caravan.
 */
using System;

[Serializable]
[Documentation(
	"A house where colonists or animals live in.",
	DocumentationAttribute.EInfoType.Building)]
public class TradeCaravanInfo : BuildingInfo {

	public override Type InstantiationType {
		get { return typeof(TradeCaravanCC); }
	}

}
