/*
 * Title card that waits four seconds and plays the banner's open animation to its end, then shows
 * the date object, starts the close animation and marks itself finished.
 */
using System.Collections;
using UnityEngine;

public class EXTitleCard : TitleCard
{
    public RagePixelSprite banner;
    public string openAnim;
    public string closeAnim;
    public GameObject exDate;
    public override void Start()
    {
        StartCoroutine(PlayEX());
    }

    private IEnumerator PlayEX()
    {
        yield return new WaitForSeconds(4);
        banner.PlayNamedAnimation(openAnim);
        while(banner.isPlaying())
        {
            yield return new WaitForEndOfFrame();
        }
        exDate.SetActive(true);
        banner.PlayNamedAnimation(closeAnim);
        // finished is set as soon as the close animation starts, without waiting for it to end.
        finished = true;
    }
}
