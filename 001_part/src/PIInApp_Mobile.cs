using System;

/// <summary>
/// This elements controls in-app purchases on the mobile platform.
/// </summary>
public class PIInApp_Mobile : PIInApp
{

	/// <summary>
	/// EventHandler
	/// </summary>
	public static event EventHandler<InAppRequestArgs> BuyItemRequest
	{
		// Static events: all instances share these subscribers.
		add { BuyItemInvoker += value; }
		remove { BuyItemInvoker -= value; }
	}
	public static event EventHandler<InAppRequestArgs> RestorePurchasesRequest
	{
		add { RestorePurchasesInvoker += value; }
		remove { RestorePurchasesInvoker -= value; }
	}

	static EventHandler<InAppRequestArgs> BuyItemInvoker;
	static EventHandler<InAppRequestArgs> RestorePurchasesInvoker;

	/// <summary>
	/// Buys the item.
	/// </summary>
	/// <param name="itemID">Item ID.</param>
	/// <param name="resultAction">Result action.</param>
	public override void BuyItem(string itemID, Action<InAppResultArgs> resultAction)
	{
		// With no subscriber the purchase is never started and resultAction is never called.
		if (BuyItemInvoker != null)
			BuyItemInvoker(this, new InAppRequestArgs(itemID, resultAction));
	}

	/// <summary>
	/// Restores the purchases.
	/// </summary>
	/// <param name="resultAction">Result action.</param>
	public override void RestorePurchases(Action<InAppResultArgs> resultAction)
	{
		if (RestorePurchasesInvoker != null)
			RestorePurchasesInvoker(this, new InAppRequestArgs(string.Empty, resultAction));
	}
}

/// <summary>
/// In app request arguments.
/// </summary>
public class InAppRequestArgs : EventArgs
{
	public string id { get; private set; }

	public Action<InAppResultArgs> action { get; private set; }


	public InAppRequestArgs(string id, Action<InAppResultArgs> action)
	{
		this.id = id;
		this.action = action;
	}

}

/// <summary>
/// In app result arguments.
/// </summary>
public class InAppResultArgs : EventArgs
{
	public PIInApp.InAppResult inAppResult { get; private set; }
	public InAppItem[] inAppItems { get; private set; }
	public string errorMessage { get; private set; }

	public InAppResultArgs(PIInApp.InAppResult inAppResult, InAppItem[] inAppItems, string errorMessage)
	{
		this.inAppResult = inAppResult;
		this.inAppItems = inAppItems;
		this.errorMessage = errorMessage;
	}

	/// <summary>
	/// A result with items carries an empty error message, never null.
	/// </summary>
	public InAppResultArgs(PIInApp.InAppResult inAppResult, InAppItem[] inAppItems) : this(inAppResult, inAppItems, string.Empty)
	{
	}

	/// <summary>
	/// An error result has null items, so readers must check inAppItems before iterating.
	/// </summary>
	public InAppResultArgs(PIInApp.InAppResult inAppResult, string errorMessage) : this(inAppResult, (InAppItem[])null, errorMessage)
	{
	}

}
