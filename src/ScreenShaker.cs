/*
 * Shakes the screen for the shake tag (Typewriter.Shake). SceneManager.GetScreenShaker calls Setup
 * with its root object and the loaded set's root before each shake: the set root is shaken (the GUI
 * beside it stays still), or the root object while no set is loaded.
 * Each shake swings the root back and forth through its rest position, speed times a second, up to
 * distance pixels out, for time seconds; the easing fades the swing in, out, or in and then out.
 * The tag's axis choices arrive as (horizontal, vertical): shake (true, false) swings along x,
 * shakeY (false, true) along y, shakeXY (true, true) along both. A blended shake adds to the
 * shakes running, a "set" one replaces them. The swing is scaled by the screen shake option
 * (Typewriter.screenShake) and kept to whole pixels. The offset is put on top of the root's own
 * position each frame and taken off again, so scrolling can go on, and the root is back at rest
 * when the last shake ends.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScreenShaker : MonoBehaviour
{
    public class ScreenShake
    {
        public enum ShakeEasing { NONE, EASE_IN, EASE_OUT, EASE_INOUT }

        public float speed;             // Swings (out, back, out the other way, back) per second
        public float distance;          // Pixels out from rest
        public float time;              // Seconds the shake lasts
        public bool horizontal;
        public bool vertical;
        public ShakeEasing easing;
        public float elapsed;

        public bool Finished
        {
            get { return elapsed >= time; }
        }

        /// <summary>
        /// The offset of this shake at its current time.
        /// </summary>
        public Vector2 Offset()
        {
            float progress = time > 0 ? Mathf.Clamp(elapsed / time, 0f, 1f) : 1f;
            float strength = 1f;
            switch (easing)
            {
                case ShakeEasing.EASE_IN:
                    strength = progress;
                    break;
                case ShakeEasing.EASE_OUT:
                    strength = 1f - progress;
                    break;
                case ShakeEasing.EASE_INOUT:
                    strength = 1f - Mathf.Abs(progress * 2f - 1f);
                    break;
            }

            // Triangle wave: 0, out to 1, back through 0 to -1, back to 0 once per swing.
            float phase = elapsed * speed + 0.25f;
            float wave = 1f - 4f * Mathf.Abs(phase - Mathf.Floor(phase) - 0.5f);

            float amount = wave * distance * strength;
            return new Vector2(horizontal ? amount : 0f, vertical ? amount : 0f);
        }
    }

    private List<ScreenShake> shakes = new List<ScreenShake>();
    private GameObject target;          // The object being shaken
    private Vector3 applied;            // The offset now put on the target

    /// <summary>
    /// Picks what to shake: the set root if a set is loaded, else the root object.
    /// </summary>
    public void Setup(GameObject rootObject, GameObject setRoot)
    {
        GameObject newTarget = setRoot != null ? setRoot : rootObject;
        if (newTarget == target)
        {
            return;
        }
        if (target != null)
        {
            target.transform.localPosition -= applied;
        }
        applied = Vector3.zero;
        target = newTarget;
    }

    public void AddScreenShake(float speed, float distance, float time, bool horizontal, bool vertical, bool blend, ScreenShake.ShakeEasing easing)
    {
        if (!blend)
        {
            shakes.Clear();
        }

        ScreenShake shake = new ScreenShake();
        shake.speed = speed;
        shake.distance = distance;
        shake.time = time;
        shake.horizontal = horizontal;
        shake.vertical = vertical;
        shake.easing = easing;
        shakes.Add(shake);
    }

    private void Update()
    {
        if (target == null)
        {
            // The shaken object went with its set.
            applied = Vector3.zero;
            shakes.Clear();
            return;
        }
        if (shakes.Count == 0 && applied == Vector3.zero)
        {
            return;
        }

        Vector2 total = Vector2.zero;
        for (int i = shakes.Count - 1; i >= 0; i--)
        {
            shakes[i].elapsed += Time.deltaTime;
            if (shakes[i].Finished)
            {
                shakes.RemoveAt(i);
            }
            else
            {
                total += shakes[i].Offset();
            }
        }

        float scale = Typewriter.screenShake;
        Vector3 offset = new Vector3(Mathf.Floor(total.x * scale + 0.5f), Mathf.Floor(total.y * scale + 0.5f), 0f);
        target.transform.localPosition += offset - applied;
        applied = offset;
    }
}
