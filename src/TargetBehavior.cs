/*
 * One step of a zap-grid target's routine (Target.behaviors): for time seconds the target is in
 * cover or out, shielded or not, playing animation; an attacking step shoots the player at its end.
 * HitType grades what a zap does to a target (ZapWidget plays the sound of the highest grade hit):
 * NONE nothing was hit, BLOCK the zap was blocked by a shield, HIT the target took a hit, KILL the
 * hit finished it.
 */
using System;

[Serializable]
public class TargetBehavior
{
    public enum HitType { NONE, BLOCK, HIT, KILL }

    public float time = 1f;         // Seconds the step lasts
    public bool cover;              // Out of reach of the zapper
    public bool shielded;           // Zaps are blocked
    public bool attack;             // Shoots the player when the step ends
    public string animation;        // Played on the target's sprite when the step starts
}
