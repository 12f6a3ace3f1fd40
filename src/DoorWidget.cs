/*
 * Slides two child objects apart vertically to open and together to close, animating over animTime
 * unless asked to jump straight there. Open and Close only record the wanted state in shouldClose.
 * Update compares it with the last applied state in close and starts at most one Move coroutine at
 * a time, so a request made mid-move is picked up once that move ends. The closed positions are
 * wherever the halves sit when Setup first runs, and the open positions are derived from them.
 */
using System.Collections;
using UnityEngine;

public class DoorWidget : MonoBehaviour
{
    public GameObject upper;
    public GameObject lower;
    private bool setup;
    public bool shouldClose;
    private bool moving = false;
    private Vector3 closeUpper;
    private Vector3 closeLower;
    private Vector3 openUpper;
    private Vector3 openLower;
    private string openSound = "OpeningFX3";
    private string closeSound = "DoorsClose";
    private string closeFinish = "DoorsClick";
    public float animTime = 0.5f;
    private bool close = true;
    /// <summary>
    /// Distance each half travels when opening: the upper half moves up by this many local units
    /// and the lower half moves down by the same amount.
    /// </summary>
    private float offset = 71;
    public void Close(bool immediate = false)
    {
        shouldClose = true;
        // An immediate change syncs close so Update starts no animation. It runs Setup first if
        // Start has not yet done so, so the target positions exist, and it cancels any Move still
        // running.
        if (immediate)
        {
            close = shouldClose;
            if (!setup)
            {
                Setup();
            }
            StopAllCoroutines();
            moving = false;
            upper.transform.localPosition = closeUpper;
            lower.transform.localPosition = closeLower;
        }
    }
    public void Appear()
    {
        upper.GetComponent<RagePixelSprite>().PlayNamedAnimation("2064appear");
        lower.GetComponent<RagePixelSprite>().PlayNamedAnimation("2064appear");
    }
    public void Open(bool immediate = false)
    {
        shouldClose = false;
        upper.GetComponent<RagePixelSprite>().PlayNamedAnimation("2064");
        lower.GetComponent<RagePixelSprite>().PlayNamedAnimation("2064");
        if (immediate)
        {
            close = shouldClose;
            if (!setup)
            {
                Setup();
            }
            StopAllCoroutines();
            moving = false;
            upper.transform.localPosition = openUpper;
            lower.transform.localPosition = openLower;
        }
    }
    public bool Moving
    {
        get { return moving; }
        private set { moving = value; }
    }
    private void Start()
    {
        Setup();
    }
    private void Setup()
    {
        closeUpper = upper.transform.localPosition;
        closeLower = lower.transform.localPosition;
        // Example: a closed upper half at y=10 opens to y=81, and a closed lower half at y=-10
        // opens to y=-81.
        openUpper = closeUpper + Vector3.up * offset;
        openLower = closeLower - Vector3.up * offset;
        // The flag is set before the Open or Close call below, so that call does not run Setup
        // again.
        setup = true;
        if (!shouldClose)
        {
            Open(true);
        }
        else
        {
            Close(true);
        }
    }
    private void Update()
    {
        // Nothing happens before Setup, while a move is running, or when the wanted state is
        // already applied.
        if (!setup || moving == true || close == shouldClose) return;
        close = shouldClose;
        moving = true;
        StartCoroutine(Move());
    }
    private IEnumerator Move()
    {
        AudioManager.Instance.PlaySound(close ? closeSound : openSound, 0.5f);
        Vector3 targetUpper = close ? closeUpper : openUpper;
        // The start point is the opposite end of the travel, not the current position.
        Vector3 sourceUpper = close ? openUpper : closeUpper;
        Vector3 targetLower = close ? closeLower : openLower;
        Vector3 sourceLower = close ? openLower : closeLower;
        float time = 0;
        // Vector3.Lerp clamps the factor to 1. With animTime 0.5 and 0.2 s frames the factor runs
        // 0.4, 0.8, then 1.2, which is treated as 1, and the loop ends.
        while (time < animTime)
        {
            time += Time.deltaTime;
            upper.transform.localPosition = Utils.SnapToInt(Vector3.Lerp(sourceUpper, targetUpper, time / animTime));
            lower.transform.localPosition = Utils.SnapToInt(Vector3.Lerp(sourceLower, targetLower, time / animTime));
            yield return new WaitForEndOfFrame();
        }
        // After the loop both halves are set exactly to their targets, whatever rounding the last
        // interpolated step applied.
        upper.transform.localPosition = targetUpper;
        lower.transform.localPosition = targetLower;
        if (close)
        {
            AudioManager.Instance.PlaySound(closeFinish, 1);
        }
        moving = false;
    }
}
