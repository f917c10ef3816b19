/*
 * Adds purchases straight to user data, delivers one through the host with a receipt that fails
 * the check, then restores from the menu. Restore still reports completion, but no id is owned,
 * either in memory or in a freshly loaded UserData. A direct purchase leaves nothing owned and
 * raises no message.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Purchases and restore, against a store that never takes payment.
public class ShopTests
{
	[Fact]
	public void RestoreButtonChecksEveryStoredReceiptAndSaysItIsComplete()
	{
		using Session session = new Session(3);
		session.Ready();
		// A delivered purchase whose receipt fails the check is recorded as not bought.
		Game.GetUserData().AddIAP("world_grass", true);
		Host.DeliverPurchase("world_grass", "receipt-grass");
		Assert.False(Game.GetUserData().HasIAP("world_grass"));
		Assert.False(Iap.IsPurchased("world_grass"));
		Game.GetUserData().AddIAP("world_water", true);

		session.Click("menu_button");
		session.Click("Restore");
		Assert.Equal("Purchase Restore", session.Find<Text>("MessageTitle").text);
		Assert.Equal("Restoring of purchase information complete.", session.Find<Text>("MessageText").text);
		// A new UserData that is initialised and then loaded reads only what was stored, so the
		// loop checks the saved copy as well as the live one.
		UserData saved = new UserData();
		saved.Initialise();
		saved.Load();
		foreach (string id in Iap.s_iapList)
		{
			Assert.False(Game.GetUserData().HasIAP(id), id);
			Assert.False(saved.HasIAP(id), id);
		}
		Assert.False(Iap.HasAnyPurchases());
	}

	[Fact]
	public void PurchaseIsAnsweredUnpaidAndUnlocksNothing()
	{
		using Session session = new Session(3);
		session.Ready();
		Iap.PurchaseItem("world_water");
		Assert.False(Iap.IsPurchased("world_water"));
		Assert.False(Game.GetUserData().HasAnyIAP());
		Assert.False(session.MessageShown());
	}
}
