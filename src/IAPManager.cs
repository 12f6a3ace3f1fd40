/*
 * Tracks whether the full game is unlocked by writing flags to Memory and setting the scene
 * manager's Demo value, and talks to the store through coroutines. RequestReceipts checks for an
 * existing receipt and unlocks if one is found. RequestUnlock clears the result flags, then starts
 * a coroutine that waits frame by frame until the store's purchase callback answers, and sets
 * either the unlock flags or iap_fail.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IAPManager : Manager
{
    public static IAPManager instance;

    // The store's product that unlocks the full game.
    private const string PRODUCT = "FULL_GAME_UNLOCK";

    public static IAPManager Instance
    {
        get { return GetInstance(ref instance); }
        private set { }
    }

    protected override void Init()
    {

    }
    
    protected override void OnDestroy()
    {
        
    }
    
    public void UnlockGame()
    {
        Memory.Set("FULL_GAME_UNLOCK", true);
        Memory.Set("$demo", false);
        SceneManager.Instance.Demo = false;
    }

    private void LockGame()
    {
        Memory.Set("FULL_GAME_UNLOCK", false);
        Memory.Set("$demo", true);
        SceneManager.Instance.Demo = true;
    }

    public void RequestReceipts()
    {    
        StartCoroutine(RequestReceiptRoutine());
    }

    IEnumerator RequestReceiptRoutine()
    {
        // Without a receipt nothing changes, so this path can only unlock the game and never locks
        // it.
        if (InAppStore.HasReceipt(PRODUCT))
        {
            UnlockGame();
        }
        yield break;
    }

    IEnumerator RequestPurchaseRoutine()
    {
        bool answered = false;
        bool paid = false;
        // The callback writes both locals, and the loop below yields once per frame until answered
        // is true.
        InAppStore.RequestPurchase(PRODUCT, result => { paid = result; answered = true; });
        while (!answered)
        {
            yield return null;
        }

        if (paid)
        {
            UnlockGame();
            Memory.Set("$UNLOCK", true);
        }
        else
        {
            Memory.Set("iap_fail", true);
        }
    }

    /// <summary>
    /// Asks the store to buy the full game. The answer sets $UNLOCK or iap_fail, which the unlock option of TextMenu waits for.
    /// </summary>
    public void RequestUnlock()
    {
        // These flags are cleared before the request so an answer left over from an earlier
        // attempt is not read as the result of this one.
        Memory.Set("$UNLOCK", false);
        Memory.Set("iap_fail", false);
        Memory.Set("iap_cancel", false);
        StartCoroutine(RequestPurchaseRoutine());
    }
}
