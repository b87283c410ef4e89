/*
 * Describes one caravan trade: a single offered item is exchanged for ReceiveGoodsPerOfferGoods
 * items of the received type.
 */
using JetBrains.Annotations;

public class TradeCaravanRecipe {

	[NotNull]
	public ObjectType offer;
	public int ReceiveGoodsPerOfferGoods;
	[NotNull]
	public ObjectType receive;

	public override string ToString() {
		return $"Offer {@offer.name} → {receive.name} ({ReceiveGoodsPerOfferGoods})";
	}
}
