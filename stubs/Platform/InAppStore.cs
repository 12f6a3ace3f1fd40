// Stand-in for the platform in-app purchase store: nothing is ever bought here, so every answer is "not paid".
using System;

public static class InAppStore
{
    // For tests only: set true to make the store answer that the game has been paid for.
    public static bool Paid;

    // Asks the store to buy the product; onResult gets whether it is paid for (answered at once).
    public static void RequestPurchase(string product, Action<bool> onResult)
    {
        onResult(Paid);
    }

    // Whether the store holds a receipt for the product.
    public static bool HasReceipt(string product)
    {
        return Paid;
    }
}
