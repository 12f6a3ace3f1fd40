/*
 * Exposes a read-only Finished flag; the base Start sets it at once, and Start is virtual so
 * derived cards can override it.
 */
using UnityEngine;

public class TitleCard : MonoBehaviour
{
    protected bool finished;

    public AudioClip clip;
    public float clipDelay;

    public bool Finished
    {
        get
        {
            return this.finished;
        }
    }

    public virtual void Start()
    {
        this.finished = true;
    }
}
