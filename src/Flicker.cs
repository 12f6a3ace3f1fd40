/*
 * Cycles a sprite's tint through color snapshots, holding each for its own time and wrapping back
 * to the first after the last. Start applies the first snapshot and Update advances them.
 */
using UnityEngine;

public class Flicker : MonoBehaviour
{
    public FlickerSnapshot[] Snapshots;
    private RagePixelSprite sprite;
    private float currentDelay;
    private float timer;
    private int currentSnapshot;

    [System.Serializable]
    public class FlickerSnapshot
    {
        public Color color;
        public float time;
    }

    private void Start()
    {
        // With no snapshots the sprite is never fetched and Update returns early.
        if (Snapshots.Length == 0) return;
        sprite = GetComponent<RagePixelSprite>();
        UpdateSnapshot();
    }

    private void Update()
    {
        if (Snapshots.Length == 0) return;
        timer += Time.deltaTime;
        // Example: times 0.1 and 0.3 hold color 0 about 0.1 s, then color 1 about 0.3 s, then
        // repeat. Resetting to 0 drops any overshoot, so each hold runs slightly longer than its
        // time.
        if (timer > currentDelay)
        {
            timer = 0;
            currentSnapshot = (currentSnapshot + 1) % Snapshots.Length;
            UpdateSnapshot();
        }
    }

    private void UpdateSnapshot()
    {
        // Without a sprite currentDelay stays 0, so the index advances every frame with no visible
        // change.
        if (sprite != null)
        {
            sprite.SetTintColor(Snapshots[currentSnapshot].color);
            currentDelay = Snapshots[currentSnapshot].time;
        }
    }
}
