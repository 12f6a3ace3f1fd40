using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IAPManager : Manager
{
    public static IAPManager instance;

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
        yield break;
    }

    IEnumerator RequestPurchaseRoutine()
    {
        yield break;
    }

    public void RequestUnlock()
    {

    }
}
