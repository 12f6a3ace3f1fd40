/*
 * Adds sprite animations to the button: highlighting plays highlightAnim and, when loopHighlight
 * is set, a coroutine switches to that looping animation once the first one finishes;
 * unhighlighting and pressing play their own animations.
 */
using System.Collections;
using UnityEngine;

public class SingleImageButton : SingleButton {

    public RagePixelSprite sprite;
    public string highlightAnim;
    public string loopHighlight;
    public string select;
    public string unhighlightAnim;

    /// <summary>
    /// Lets the coroutine skip the loop if the button was unhighlighted while the first animation
    /// played.
    /// </summary>
    bool highlighted;

    protected override void Highlight () {
        highlighted = true;
        sprite.PlayNamedAnimation(highlightAnim);
        if(!string.IsNullOrEmpty(loopHighlight)) {
            StartCoroutine(TriggerLoopHighlight());
        }
    }

    protected override void Unhighlight () {
        highlighted = false;
        sprite.PlayNamedAnimation(unhighlightAnim);
    }

    protected override void Trigger () {
        sprite.PlayNamedAnimation(select);
        base.Trigger();
    }

    IEnumerator TriggerLoopHighlight() {
        while(sprite.isPlaying()) {
            yield return new WaitForEndOfFrame();
        }
        if(highlighted) {
            sprite.PlayNamedAnimation(loopHighlight);
            sprite.animationMode = RagePixelSprite.AnimationMode.Loop;
        }
    }
}
