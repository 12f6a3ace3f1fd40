using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// This behavior implements 2D Box collision detection to restrict mouse inputs for 2D/3D objects.
/// </summary>
public class CursorCollider : InputHandler
{
    /// <summary>
    /// This property lists the BoxCollider components to test.
    /// </summary>
    public List<BoxCollider2D> Colliders = new List<BoxCollider2D>();

    public BoxCollider2D[] BoxColliders;

    /// <summary>
    /// This property restricts input to the area of this collider, if set.
    /// </summary>
    public BoxCollider2D ActiveRegion;

    public Color openColor;
    public Color closeColor;
    public Color onColor;
    public Color offColor;

    /// <summary>
    /// This property is the calculated average of all the BoxCollider object positions.
    /// </summary>
    public Vector3 Center
    {
        get
        {
            Vector3 sum = Vector3.zero;
            foreach (BoxCollider2D col in Colliders)
            {
                sum += new Vector3(col.offset.x, col.offset.y, 0) + col.transform.position;
            }
            return sum / (float)Colliders.Count;
        }
        private set
        {

        }
    }

    /// <summary>
    /// This property is the calculated average of all the BoxCollider object sizes.
    /// </summary>
    public Vector2 Size
    {
        get
        {
            Vector2 sum = Vector2.zero;
            foreach (BoxCollider2D col in Colliders)
            {
                sum += col.size;
            }
            return sum / (float)Colliders.Count;
        }
        private set
        {

        }
    }

    /// <summary>
    /// This delegate method is called with the calling gameobject when the mouse is over the collider.
    /// </summary>
    public Action<GameObject> OnMouseEnter;
    /// <summary>
    /// This delegate method is called with the calling gameobject when the mouse leaves the collider.
    /// </summary>
    public Action<GameObject> OnMouseExit;
    /// <summary>
    /// This delegate method is called with the calling gameobject when the mouse is clicked or tapped.
    /// </summary>
    public Action<GameObject> OnMouseClick;
    /// <summary>
    /// This delegate method is called with the calling gameobject when the mouse moves inside the collider.
    /// </summary>
    public Action<GameObject> OnMouseOver;
    /// <summary>
    /// This delegate method is not yet implemented.
    /// </summary>
    public Action<GameObject> OnMouseDown;
    /// <summary>
    /// This delegate method is not yet implemented.
    /// </summary>
    public Action<GameObject> OnMouseUp;


    /// <summary>
    /// Private mouseIsOver flag that tracks the state of the mouse in the collider.
    /// </summary>
    private bool _mouseIsOver = false;

    /// <summary>
    /// The flags to indicate which input types will trigger the callbacks implemented in the handler.
    /// </summary>

    public bool TriggerOnRelease;
    /// <summary>
    /// This property makes input trigger on touch input, if true.
    /// </summary>
    public bool TriggerOnHold;
    /// <summary>
    /// This property ignores mouse events on the collider.
    /// </summary>
    public bool TouchDragOnly;
    /// <summary>
    /// This property returns the state of the mouse.
    /// </summary>
    /// <returns>
    /// The boolean state of the mouse.
    /// </returns>
    public bool HasMouseOver()
    {
        return _mouseIsOver;
    }

    /// <summary>
    /// This property enables and disables the collider.
    /// </summary>
    /// <param name="active">
    /// The boolean state for the collider.
    /// </param>
    public void SetActive(bool active)
    {
        _mouseIsOver = false;
        foreach (BoxCollider2D col in Colliders)
        {
            col.enabled = active;
        }
    }
    /// <summary>
    /// This property is used to animate or move the collider around.
    /// </summary>
    public void Refresh()
    {
        _mouseIsOver = false;
        foreach (BoxCollider2D col in Colliders)
        {
            if (Camera.main == null)
            {
                return;
            }
            Vector3 mouse = InputManager.Instance.MousePosition;
            if (RectFromCollider(col).Contains(new Vector2(mouse.x, mouse.y)))
            {

                if (ActiveRegion != null)
                {
                    if (!RectFromCollider(ActiveRegion).Contains(new Vector2(mouse.x, mouse.y)))
                    {
                        _mouseIsOver = false;
                        continue;	//We're not contained in the active region, so we can't result in mouse over
                    }
                }
                _mouseIsOver = true;
                if (OnMouseEnter != null)
                {
                    OnMouseEnter(gameObject);
                }
                return;
            }

        }
    }

    protected override int InputFlags()
    {
        return (int)(InputFlag.MOVE | InputFlag.TAP);
    }
    /// <summary>
    /// This method tests input against the collider.
    /// </summary>
    /// <param name="inputEvent">
    /// The input event to test.
    /// </param>
    public override void HandleInput(InputEvent inputEvent)
    {

        if (!gameObject.activeInHierarchy || InputManager.Blocked)
        {
            return;
        }
        if (ActiveRegion != null)
        {
            if (!RectFromCollider(ActiveRegion).Contains(inputEvent.MousePosition))
            {
                if (_mouseIsOver)
                {
                    _mouseIsOver = false;
                    if (OnMouseExit != null)
                    {
                        OnMouseExit(gameObject);
                    }
                }
                return;
            }
        }
        if (inputEvent.HasFlag(InputFlag.MOVE))
        {
            bool hasOverride = false;
            foreach (BoxCollider2D col in Colliders)
            {
                if (RectFromCollider(col).Contains(inputEvent.MousePosition))
                {
                    if (!_mouseIsOver)
                    {
                        _mouseIsOver = true;
                        if (OnMouseEnter != null)
                        {
                            OnMouseEnter(gameObject);
                        }
                        else if (OnMouseOver != null)
                        {
                            OnMouseOver(gameObject);
                        }
                    }
                    else if (OnMouseOver != null)
                    {
                        OnMouseOver(gameObject);
                    }
                    hasOverride = true;
                    return;
                }
            }
            if (!hasOverride && _mouseIsOver)
            {
                _mouseIsOver = false;
                if (OnMouseExit != null)
                {
                    OnMouseExit(gameObject);
                }
            }
        }
        if (inputEvent.HasFlag(InputFlag.TAP) && _mouseIsOver == true && OnMouseClick != null && gameObject != null)
        {
            OnMouseClick(gameObject);
        }
    }
    /// <summary>
    /// This method converts a 2D box collider to a rectangle.
    /// </summary>
    /// <param name="collider">
    /// The box collider to convert.
    /// </param>
    /// <returns>
    /// The converted rect.
    /// </returns>
    private Rect RectFromCollider(BoxCollider2D collider)
    {
        Rect ret = new Rect(0, 0, 0, 0);
        if (collider != null)
        {
            Vector2 colliderCenter = collider.offset + new Vector2(collider.transform.position.x, collider.transform.position.y);
            ret = new Rect(colliderCenter.x - collider.size.x / 2, colliderCenter.y - collider.size.y / 2, collider.size.x, collider.size.y);
        }
        return ret;
    }
    /// <summary>
    /// This property is used to test a vector against the collider.
    /// </summary>
    /// <param name="targetPoint">
    /// The vector to test.
    /// </param>
    /// <returns>
    /// The result of the test.
    /// </returns>
    public bool Contains(Vector3 targetPoint)
    {
        foreach (BoxCollider2D col in Colliders)
        {
            Rect rect = RectFromCollider(col);
            if (rect.Contains(new Vector2(targetPoint.x, targetPoint.y)))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// This property is used to test another cursor collider against the collider.
    /// </summary>
    /// <param name="collider">
    /// The cursor collider to test.
    /// </param>
    /// <returns>
    /// The result of the test.
    /// </returns>
    public bool Contains(CursorCollider collider)
    {
        foreach (BoxCollider2D col in Colliders)
        {
            foreach (BoxCollider2D other in collider.Colliders)
            {
                Rect rect = RectFromCollider(col);
                if (rect.Overlaps(RectFromCollider(other)))
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// This property is used to test another 2D box collider against the collider.
    /// </summary>
    /// <param name="collider">
    /// The collider to test.
    /// </param>
    /// <returns>
    /// The result of the test.
    /// </returns>
    public bool Contains(BoxCollider2D collider)
    {
        foreach (BoxCollider2D col in Colliders)
        {
            Rect rect = RectFromCollider(col);
            if (rect.Overlaps(RectFromCollider(collider)))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// This routine executes at startup.
    /// </summary>
    private void Start()
    {
        if (BoxColliders != null)
        {
            foreach (BoxCollider2D col in BoxColliders)
            {
                Colliders.Add(col);
            }
        }
    }
}
