/*
 * A shop pack that grants nothing and is not a gear source.
 */
namespace WelroLor
{
	public class EmptyShopPack : ShopPack
	{
		// Properties, Instance
		public override bool IsGearSource
		{
			get
			{
				return false;
			}
		}


		// Methods, Instance, Public
		public override void GivePack(ShopPackCurrency priceCurrency, float priceAmount)
		{
		}
	}
}
