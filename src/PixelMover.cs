/*
 * Moves its object from point to point: the move tag (Typewriter.Move) and the chase puzzle's taxi.
 * Points given to Move are queued and run at once, one after another. Default points (the move tag's
 * "default") form a routine that runs when Resume is called (the tag's "play"): once through, or
 * round and round while loopDefault is set; pauseAtLoopEnd pauses it when it comes round to its
 * start. Queued moves go before the routine. While paused nothing moves.
 * For each point the mover flips its sprite as the point says, plays the point's animation (or one
 * of its random animations) and glides there in time + a random part of randomTime seconds
 * (animSpeedMod speeds this up or slows it down). A relative point is an offset from where the
 * move starts; an absolute one is a world position (the taxi's points are stoplight positions).
 * On arrival the depth is set to zDepth if one is given, and with wait the mover holds until the
 * animation has played out. When nothing is left to do, endMoveCallback is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PixelMover : MonoBehaviour
{
    public struct MovePoint
    {
        public Vector2 point;               // Offset (relative) or world position (absolute)
        public float time;                  // Seconds the move takes
        public float randomTime;            // Up to this many seconds more, at random
        public bool wait;                   // Hold at the point until the animation has played
        public float zDepth;                // Depth on arrival (0: keep the depth)
        public bool relative;               // Point is an offset from where the move starts
        public bool flipHorizontal;
        public bool flipVertical;
        public string[] randomAnimations;   // One of these is played (when given)
        public string animationToPlay;      // Played when no random animations are given
    }

    public Action endMoveCallback;          // Called when the mover has nothing more to do
    public bool loopDefault;                // Run the default points round and round
    public bool paused;
    public bool pauseAtLoopEnd;             // Pause when the default points come round again
    public float animSpeedMod = 1f;         // Speed of the moves (2: twice as fast)

    private Queue<MovePoint> moves = new Queue<MovePoint>();
    private List<MovePoint> defaultPoints = new List<MovePoint>();
    private bool playingDefault;
    private int defaultIndex;

    private bool moving;
    private bool arrived;
    private MovePoint current;
    private Vector3 from, to;
    private float duration, elapsed;
    private RagePixelSprite sprite;

    private void Awake()
    {
        sprite = GetComponent<RagePixelSprite>();
    }

    public void Move(MovePoint point)
    {
        moves.Enqueue(point);
    }

    public void AddNewDefaultPoint(MovePoint point)
    {
        defaultPoints.Add(point);
    }

    /// <summary>
    /// Drops every queued and default point and stops where it is.
    /// </summary>
    public void Clear()
    {
        moves.Clear();
        defaultPoints.Clear();
        playingDefault = false;
        defaultIndex = 0;
        moving = false;
    }

    /// <summary>
    /// Unpauses and (re)starts the default points.
    /// </summary>
    public void Resume()
    {
        paused = false;
        playingDefault = true;
    }

    private void Update()
    {
        if (paused)
        {
            return;
        }

        if (moving)
        {
            if (!Advance())
            {
                return;
            }
            moving = false;
            if (!StartNext() && endMoveCallback != null)
            {
                endMoveCallback();
            }
        }
        else
        {
            StartNext();
        }
    }

    // Moves on towards the current point; true once the point is done with.
    private bool Advance()
    {
        if (!arrived)
        {
            elapsed += Time.deltaTime * animSpeedMod;
            float t = duration > 0 ? Mathf.Clamp(elapsed / duration, 0f, 1f) : 1f;
            transform.position = Vector3.Lerp(from, to, t);
            if (t < 1f)
            {
                return false;
            }
            arrived = true;
            if (current.zDepth != 0)
            {
                Vector3 local = transform.localPosition;
                transform.localPosition = new Vector3(local.x, local.y, current.zDepth);
            }
        }
        return !(current.wait && sprite != null && sprite.isPlaying());
    }

    // Starts the next queued move, else the next default point; false when there is none.
    private bool StartNext()
    {
        if (moves.Count > 0)
        {
            Begin(moves.Dequeue());
            return true;
        }
        if (!playingDefault || defaultPoints.Count == 0)
        {
            return false;
        }
        if (defaultIndex >= defaultPoints.Count)
        {
            defaultIndex = 0;
            if (!loopDefault)
            {
                playingDefault = false;
                return false;
            }
            if (pauseAtLoopEnd)
            {
                pauseAtLoopEnd = false;
                paused = true;
                return true;
            }
        }
        Begin(defaultPoints[defaultIndex++]);
        return true;
    }

    private void Begin(MovePoint point)
    {
        current = point;
        from = transform.position;
        to = point.relative
            ? from + new Vector3(point.point.x, point.point.y, 0f)
            : new Vector3(point.point.x, point.point.y, from.z);
        duration = point.time + UnityEngine.Random.value * point.randomTime;
        elapsed = 0f;
        arrived = false;
        moving = true;

        if (sprite != null)
        {
            sprite.SetHorizontalFlip(point.flipHorizontal);
            sprite.SetVerticalFlip(point.flipVertical);
            string anim = point.animationToPlay;
            if (point.randomAnimations != null && point.randomAnimations.Length > 0)
            {
                anim = point.randomAnimations[(int)(UnityEngine.Random.value * 1000) % point.randomAnimations.Length];
            }
            if (!string.IsNullOrEmpty(anim))
            {
                sprite.PlayNamedAnimation(anim);
            }
        }
    }
}
