/*
 * On Start, plays the animation named AnimationName on this object's RagePixelSprite.
 */
using UnityEngine;

public class TestAnimation : MonoBehaviour {
    public string AnimationName;
    private RagePixelSprite sprite;
	// Use this for initialization
	void Start () {
        sprite = this.gameObject.GetComponent<RagePixelSprite>();
        sprite.PlayNamedAnimation(AnimationName);
	}
}
