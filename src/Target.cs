/*
 * A target of the zap-grid puzzle, on a set object; the addTarget tag registers it with the
 * TargetManager. While the puzzle is on and its grid is the active menu, it runs through its
 * behaviors round and round (cover, shield, attack). A zap that reaches it (ZapWidget.TriggerSelected skips it in cover)
 * does what CurrentHitType says: a shield blocks it, otherwise it costs the target one of its hits
 * and the last one kills it. A free hit target can be zapped without charge and without it counting
 * as a shot; with a recharging zap grid, zapping it fills the charge.
 */
using UnityEngine;

public class Target : MonoBehaviour
{
    public bool freeHit;                    // Zapping it costs no shot
    public int hits = 1;                    // Hits it takes to kill it
    public TargetBehavior[] behaviors = new TargetBehavior[0];

    private int hitsLeft;
    private int step;
    private float stepTime;

    /// <summary>
    /// Readies the target for a (new) round: full hits, first step, shown.
    /// </summary>
    public void ResetTarget()
    {
        hitsLeft = hits;
        gameObject.SetActive(true);
        StartStep(0);
    }

    public bool InCover()
    {
        return CurrentStep() != null && CurrentStep().cover;
    }

    public TargetBehavior.HitType CurrentHitType()
    {
        if (CurrentStep() != null && CurrentStep().shielded)
        {
            return TargetBehavior.HitType.BLOCK;
        }
        return hitsLeft <= 1 ? TargetBehavior.HitType.KILL : TargetBehavior.HitType.HIT;
    }

    public void Hit()
    {
        TargetManager manager = TargetManager.Instance;
        if (freeHit && manager.zapWidget != null && manager.zapWidget.canRecharge)
        {
            manager.zapWidget.AddCharge(10);
        }

        switch (CurrentHitType())
        {
            case TargetBehavior.HitType.HIT:
                hitsLeft--;
                manager.TargetHit();
                break;
            case TargetBehavior.HitType.KILL:
                hitsLeft = 0;
                gameObject.SetActive(false);
                manager.TargetKilled(this);
                break;
        }
    }

    private void Update()
    {
        TargetManager manager = TargetManager.Instance;
        if (behaviors.Length == 0 || !manager.active || manager.zapWidget == null || !manager.zapWidget.Enabled || !manager.targets.Contains(this))
        {
            return;
        }

        stepTime += Time.deltaTime;
        if (stepTime < CurrentStep().time)
        {
            return;
        }
        if (CurrentStep().attack)
        {
            manager.PlayerHit();
        }
        StartStep((step + 1) % behaviors.Length);
    }

    private TargetBehavior CurrentStep()
    {
        return behaviors.Length > 0 ? behaviors[step] : null;
    }

    private void StartStep(int index)
    {
        step = index;
        stepTime = 0f;
        RagePixelSprite sprite = GetComponent<RagePixelSprite>();
        if (CurrentStep() != null && sprite != null && !string.IsNullOrEmpty(CurrentStep().animation))
        {
            sprite.PlayNamedAnimation(CurrentStep().animation);
        }
    }
}
