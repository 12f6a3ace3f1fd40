/*
 * Animates a looping "LOADING..." label: each physics step past nextUpdateTime appends the next
 * CharArray entry, at least 0.15 s apart. After the final dot it blanks the label for 0.75 s and
 * starts over. Start publishes the instance through the static singleton, which OnDestroy clears.
 */
using UnityEngine;

public class LoadingTyper : MonoBehaviour
{
    public RagePixelText pixelText;

    private float nextUpdateTime;
    private int charIdx;
    private string displayString;

    private string[] CharArray = new string[] { "", "L", "O", "A", "D", "I", "N", "G", ".", ".", "."};

    public static LoadingTyper singleton;

    // Use this for initialization
    private void Start ()
    {
        singleton = this;
    }

    private void OnDestroy()
    {
        singleton = null;
    }

    private void FixedUpdate ()
    {
        if (Time.time >= nextUpdateTime)
        {
            if (charIdx == 11)
            {
                charIdx = 0;
                displayString = "";
                nextUpdateTime = Time.time + .75f;
            }

            if (charIdx == 0)
                displayString = CharArray[charIdx];
            else
                displayString += CharArray[charIdx];
            ++charIdx;
            pixelText.SetText(displayString);
            nextUpdateTime = System.Math.Max(nextUpdateTime, Time.time + .15f);
        }
    }
}
