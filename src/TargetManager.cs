/*
 * Runs the zap-grid puzzle's targets. The zapGrid tag sets the callbacks (each loads a dialog node),
 * marks the puzzle active and sets up the ZapWidget, which registers itself here; addTarget tags
 * register the set's Target objects. A zap that damages a target calls onTargetHit, one that kills
 * it onKill; when the last target that is not a free hit dies the wave is cleared: onClear is
 * called instead and the puzzle waits for the next wave (no fire callbacks) until targets are
 * registered again. An attacking target hits the player: the grid shows the hit, the health
 * variable goes down by one and onHit is called.
 * Clear (the zapGrid tag's "end") ends the puzzle and closes the grid; Clear(false), when a set is
 * loaded, only forgets the puzzle, as the scene and its menus are being cleared anyway.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TargetManager : Manager
{
    /// <summary>
    /// A cell of the zap grid that targets can move between, with its neighbours.
    /// </summary>
    public class MovementCell
    {
        public Vector2 position;
        public MovementCell left, right, up, down;
    }

    private static TargetManager instance;

    public static TargetManager Instance
    {
        get { return GetInstance(ref instance); }
        private set { }
    }

    public ZapWidget zapWidget;
    public List<Target> targets = new List<Target>();

    public Action onClear;          // The wave is cleared
    public Action onHit;            // The player was hit
    public Action onKill;           // A target was killed
    public Action onFire;           // A shot was fired (called by the ZapWidget)
    public Action onTargetHit;      // A target took a hit and lives

    public bool active;
    public bool waitingForWave;

    protected override void Init()
    {
        targets = new List<Target>();
    }

    public void RegisterTarget(Target target)
    {
        if (!targets.Contains(target))
        {
            targets.Add(target);
        }
        target.ResetTarget();
        waitingForWave = false;
    }

    public void TargetHit()
    {
        if (onTargetHit != null)
        {
            onTargetHit();
        }
    }

    public void TargetKilled(Target target)
    {
        targets.Remove(target);

        bool cleared = true;
        foreach (Target t in targets)
        {
            if (!t.freeHit)
            {
                cleared = false;
            }
        }

        if (cleared)
        {
            waitingForWave = true;
        }

        if (cleared && onClear != null)
        {
            onClear();
        }
        else if (onKill != null)
        {
            onKill();
        }
    }

    public void PlayerHit()
    {
        if (zapWidget != null)
        {
            zapWidget.Hit();
            zapWidget.AddHealth(-1);
        }
        if (onHit != null)
        {
            onHit();
        }
    }

    /// <summary>
    /// Ends the puzzle: forgets the targets and callbacks, and closes the zap grid if closeWidget.
    /// </summary>
    public void Clear(bool closeWidget = true)
    {
        if (closeWidget && zapWidget != null)
        {
            MenuManager.PopMenuIf(zapWidget);
            Destroy(zapWidget.gameObject);
        }
        zapWidget = null;
        targets.Clear();
        onClear = onHit = onKill = onFire = onTargetHit = null;
        active = false;
        waitingForWave = false;
    }
}
