/*
 * Classifies a single press of the mouse or a touch into a tap, swipe, hold, drag or release.
 * InputManager creates it on the first pressed frame and calls Update on each later frame, where
 * Evaluate adds the hold and drag flags. It calls End once on release, which picks one final
 * gesture from the duration and the distance moved.
 */
using UnityEngine;

public class CursorEvent : InputEvent
{
	private const float TAP_TIME = 0.4f;
	private readonly Vector3 _initPosition;
	private Vector3 _lastPosition;
	private float _duration;
	private bool _inDrag;
	/// <summary>
	/// Swipe distance squared, 20% of the screen width: at 1000 px wide that is 200 px, or 40000;
	/// the drag threshold in Evaluate is 2% of this, 800, about 28 px.
	/// </summary>
	private readonly float _tapSqdist = Mathf.Pow(Screen.width * 0.2f, 2f);

	public Vector3 Delta
	{
		get;
		private set;
	}

	public CursorEvent(int flags) : base(flags)
	{
		_initPosition = InputManager.Instance.MouseInputPosition;
		_lastPosition = _initPosition;
	}

	/// <summary>
	/// Delta is measured before Evaluate runs, so on the frame that raises DRAG_BEGIN it is not yet
	/// refreshed; the first real drag delta arrives on the next frame.
	/// </summary>
	public CursorEvent Update(int newFlags)
	{
		Flags = newFlags;
		_duration += Time.deltaTime;
		if (_inDrag)
		{
			Delta = InputManager.Instance.MouseInputPosition - _lastPosition;
		}
		if (_lastPosition != InputManager.Instance.MouseInputPosition)
		{
			Flags |= (int)InputFlag.MOVE;
		}
		_lastPosition = InputManager.Instance.MouseInputPosition;
		Evaluate();
		return this;
	}

	/// <summary>
	/// Checked in order: an active drag ends as DRAG_END, a press longer than 0.4 s as RELEASE, and
	/// a fast move beyond the swipe distance as SWIPE plus BACK; anything else is a TAP.
	/// </summary>
	public CursorEvent End(int newFlags)
	{
		Flags = newFlags;
		if (_inDrag)
		{
			Flags |= (int)InputFlag.DRAG_END;
		}
		else if (_duration > TAP_TIME)
		{
			Flags |= (int)InputFlag.RELEASE;
		}
		else if ((_lastPosition - _initPosition).sqrMagnitude > _tapSqdist)
		{
			Delta = _lastPosition - _initPosition;
			Flags |= (int)InputFlag.SWIPE;
			Flags |= (int)InputFlag.BACK;
		}
		else
		{
			Flags |= (int)InputFlag.TAP;
		}
		return this;
	}

	/// <summary>
	/// Nothing is added before 0.4 s; after that, a press that has moved about 2.8% of the screen
	/// width starts a drag, and otherwise HOLD is raised on every frame.
	/// </summary>
	public void Evaluate()
	{
		if (_inDrag)
		{
			Flags |= (int)InputFlag.DRAG_UPDATE;
		}
		else if (_duration > TAP_TIME)
		{
			if ((_lastPosition - _initPosition).sqrMagnitude > _tapSqdist * 0.02f)
			{
				Flags |= (int)InputFlag.DRAG_BEGIN;
				_inDrag = true;
			}
			else
			{
				Flags |= (int)InputFlag.HOLD;
			}
		}
	}
}
