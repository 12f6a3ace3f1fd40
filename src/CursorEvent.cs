using UnityEngine;

public class CursorEvent : InputEvent
{
	private const float TAP_TIME = 0.4f;
	private readonly Vector3 _initPosition;
	private Vector3 _lastPosition;
	private float _duration;
	private bool _inDrag;
	private readonly float _tapSqdist = Mathf.Pow((float)Screen.width * 0.2f, 2f);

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
			Flags |= 8192;
		}
		_lastPosition = InputManager.Instance.MouseInputPosition;
		Evaluate();
		return this;
	}

	public CursorEvent End(int newFlags)
	{
		Flags = newFlags;
		if (_inDrag)
		{
			Flags |= 2048;
		}
		else if (_duration > TAP_TIME)
		{
			Flags |= 256;
		}
		else if ((_lastPosition - _initPosition).sqrMagnitude > _tapSqdist)
		{
			Delta = _lastPosition - _initPosition;
			Flags |= 4096;
			Flags |= 32768;
		}
		else
		{
			Flags |= 64;
		}
		return this;
	}

	public void Evaluate()
	{
		if (_inDrag)
		{
			Flags |= 1024;
		}
		else if (_duration > TAP_TIME)
		{
			if ((_lastPosition - _initPosition).sqrMagnitude > _tapSqdist * 0.02f)
			{
				Flags |= 512;
				_inDrag = true;
			}
			else
			{
				Flags |= 128;
			}
		}
	}
}
