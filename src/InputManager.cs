/*
 * Turns InControl action callbacks and mouse or touch state into at most one InputEvent per frame
 * and dispatches it in LateUpdate. Button presses are latched by InputActionOccured and consumed
 * by GetInput, which adds cursor gestures through GetCursorInput. Handlers are kept in two lists,
 * with interaction-menu handlers served after the rest, and each gets the event when its flag mask
 * shares a bit with it. The Instance getter subscribes the callbacks once, so Instance must be
 * touched before any input can arrive.
 */
using InControl;
using static ROMBindings;
using System.Collections.Generic;
using UnityEngine;

public class InputManager : Manager
{
	/// <summary>
	/// The stick threshold is applied to the per-frame scaled move: a full tilt (1) at 60 fps with
	/// accelerator 1 gives 100/60 ≈ 1.67, well above 0.25.
	/// </summary>
	private const float STICK_DEADZONE = 0.25f;

	private const float STICK_DELAY = 0.2f;

	private const float MOUSE_SPEED = 100f;

	public bool ReplaceSelectWithTap;

	public bool TurboMouse;

	public bool setupForInput;

	private static InputManager _instance;

	private List<InputHandler> _handlers;

	private List<InputHandler> _interactionMenuHandlers;

	/// <summary>
	/// Screen position recorded at the last cursor move; a difference from it means the real mouse
	/// moved.
	/// </summary>
	private Vector3 _lastActualMousePousition = Vector3.zero;

	private Vector3 _lastMousePosition;

	private static bool blocked;

	private float _stickUpdate;

	private float _mouseAccelerator = 1f;

	public bool UsingKeyboard;

	public bool DPad;

	private CursorEvent _cursorEvent;

	/// <summary>
	/// Screen offset added to the real pointer, stored with x and y swapped, both where it is
	/// written and where it is read.
	/// </summary>
	public Vector2 VirtualMousePosition = Vector3.zero;

	private Vector2 _lastJoystick = Vector2.zero;

	private Vector2 joystickSample = Vector2.zero;

	public Vector3 MousePosition;

	private float lastInputTime;

	/// <summary>
	/// These press latches are set by InputActionOccured and cleared by GetInput each frame, so
	/// each press is reported once.
	/// </summary>
	private bool backDown;

	private bool moveDownDown;

	private bool moveLeftDown;

	private bool moveRightDown;

	private bool moveUpDown;

	private bool openMenuDown;

	private bool useDown;

	public static bool Blocked
	{
		get
		{
			return blocked;
		}
		set
		{
			blocked = value;
		}
	}

	/// <summary>
	/// The first touch, when present, takes the place of the mouse position.
	/// </summary>
	public Vector3 MouseInputPosition
	{
		get
		{
			Vector3 mousePosition = Input.mousePosition;
			if (Input.touchCount != 0)
			{
				mousePosition = Input.touches[0].position;
			}
			return mousePosition;
		}
		private set
		{
		}
	}

	/// <summary>
	/// Presses within 0.05 s of the last accepted one are dropped. Keyboard-specific actions mark
	/// keyboard use and all others clear it, and the result is mirrored into Memory as
	/// "$computerKeyboard".
	/// </summary>
	private void InputActionOccured(PlayerAction inAction)
	{
		if (lastInputTime + 0.05f > Time.time)
		{
			return;
		}
		if (inAction.WasPressed)
		{
			UsingKeyboard = false;
			switch (InputActionManager.singleton.bindings.ActionNameLookup[inAction.Name])
			{
			case InputActions.Back:
				backDown = true;
				break;
			case InputActions.MoveDown:
				moveDownDown = true;
				break;
			case InputActions.MoveLeft:
				moveLeftDown = true;
				break;
			case InputActions.MoveRight:
				moveRightDown = true;
				break;
			case InputActions.MoveUp:
				moveUpDown = true;
				break;
			case InputActions.KeyboardMoveDown:
				UsingKeyboard = true;
				moveDownDown = true;
				break;
			case InputActions.KeyboardMoveLeft:
				UsingKeyboard = true;
				moveLeftDown = true;
				break;
			case InputActions.KeyboardMoveRight:
				UsingKeyboard = true;
				moveRightDown = true;
				break;
			case InputActions.KeyboardMoveUp:
				UsingKeyboard = true;
				moveUpDown = true;
				break;
			case InputActions.OpenMenu:
				openMenuDown = true;
				break;
			case InputActions.Use:
				useDown = true;
				break;
			case InputActions.KeyboardUse:
				UsingKeyboard = true;
				useDown = true;
				break;
			}
			Memory.Set("$computerKeyboard", UsingKeyboard);
			lastInputTime = Time.time;
		}
	}

	public void ThumbstickMovementUpdate(InputActions inAction, bool wasPressed, PlayerTwoAxisAction inAxisAction)
	{
		joystickSample.x = inAxisAction.X;
		// Y is negated here; LateUpdate decays the sample toward zero when no new updates arrive.
		joystickSample.y = 0f - inAxisAction.Y;
	}

	public static InputManager Instance
	{
		get
		{
			InputManager instance = Manager.GetInstance<InputManager>(ref _instance);
			if (!instance.setupForInput)
			{
				instance.setupForInput = true;
				InputActionManager.InputUpdate += instance.InputActionOccured;
				InputActionManager.ThumbstickMovementUpdate += instance.ThumbstickMovementUpdate;
			}
			return instance;
		}
		private set
		{
		}
	}

	private static bool IsInteractionMenuHandler(InputHandler handler)
	{
		// A handler counts as an interaction menu if it is one or sits under one in the hierarchy.
		return handler is InteractionMenu || (handler.gameObject != null && handler.gameObject.GetComponentInParent<InteractionMenu>() != null);
	}

	public static void RegisterHandler(InputHandler handler)
	{
		// Ignored during shutdown; each handler goes into exactly one of the two lists.
		if (!Manager.ShuttingDown)
		{
			if (IsInteractionMenuHandler(handler))
			{
				Instance._interactionMenuHandlers.Add(handler);
				handler.registered = true;
			}
			else
			{
				Instance._handlers.Add(handler);
				handler.registered = true;
			}
		}
	}

	public static void UnregisterHandler(InputHandler handler)
	{
		if (!Manager.ShuttingDown)
		{
			if (Instance._interactionMenuHandlers.Contains(handler))
			{
				Instance._interactionMenuHandlers.Remove(handler);
				handler.registered = false;
			}
			if (Instance._handlers.Contains(handler))
			{
				Instance._handlers.Remove(handler);
				handler.registered = false;
			}
		}
	}

	/// <summary>
	/// When Blocked, an event with MOVE is cut down to MOVE alone, and any other event goes only to
	/// SceneManager, skipping all handlers.
	/// </summary>
	public void LateUpdate()
	{
		InputEvent input = GetInput();
		if (input != null)
		{
			if (Blocked)
			{
				if (input.HasFlag(InputFlag.MOVE))
				{
					input.Flags = (int)InputFlag.MOVE;
				}
				else
				{
					SceneManager.Instance.SendInput(input);
					return;
				}
			}
			for (int i = 0; i < _handlers.Count; i++)
			{
				if ((_handlers[i].GetInputFlags() & input.Flags) != 0)
				{
					_handlers[i].HandleInput(input);
				}
			}
			for (int j = 0; j < _interactionMenuHandlers.Count; j++)
			{
				if ((_interactionMenuHandlers[j].GetInputFlags() & input.Flags) != 0)
				{
					_interactionMenuHandlers[j].HandleInput(input);
				}
			}
		}
		// Decays at 5 units per second, so a full deflection fades to zero in 0.2 s.
		joystickSample = Vector2.MoveTowards(joystickSample, Vector2.zero, Time.deltaTime * 5f);
	}

	/// <summary>
	/// Clearing the flags lets handlers destroyed after the manager skip unregistering.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		foreach (InputHandler handler in _handlers)
		{
			handler.registered = false;
		}
		foreach (InputHandler interactionMenuHandler in _interactionMenuHandlers)
		{
			interactionMenuHandler.registered = false;
		}
	}

	protected override void Init()
	{
		_handlers = new List<InputHandler>();
		_interactionMenuHandlers = new List<InputHandler>();
	}

	private InputEvent GetInput()
	{
		int flags = 0;
		InputEvent inputEvent = null;
		if (moveLeftDown)
		{
			flags |= (int)InputFlag.LEFT;
		}
		if (moveRightDown)
		{
			flags |= (int)InputFlag.RIGHT;
		}
		if (moveUpDown)
		{
			flags |= (int)InputFlag.UP;
		}
		if (moveDownDown)
		{
			flags |= (int)InputFlag.DOWN;
		}
		if (backDown)
		{
			flags |= (int)InputFlag.BACK;
		}
		if (useDown)
		{
			flags |= (int)InputFlag.SELECT;
		}
		if (openMenuDown)
		{
			flags |= (int)InputFlag.PAUSE;
		}
		backDown = false;
		moveDownDown = false;
		moveLeftDown = false;
		moveRightDown = false;
		moveUpDown = false;
		openMenuDown = false;
		useDown = false;
		// While the stick is past the deadzone, the accelerator rises toward 10; once it is
		// released, it falls back toward 1 much faster.
		Vector2 stickMove = joystickSample * MOUSE_SPEED * _mouseAccelerator * Time.deltaTime;
		if (stickMove.magnitude > STICK_DEADZONE)
		{
			UsingKeyboard = false;
			Memory.Set("$computerKeyboard", false);
			ReplaceSelectWithTap = true;
			_mouseAccelerator = Mathf.Lerp(_mouseAccelerator, 10f, Time.deltaTime * 10f);
		}
		else
		{
			_mouseAccelerator = Mathf.Lerp(_mouseAccelerator, 1f, Time.deltaTime * 100f);
		}
		// A cursor gesture takes precedence; otherwise a plain event is made only when some flag,
		// possibly just MOVE from the cursor check, is set.
		inputEvent = GetCursorInput(ref flags);
		if (inputEvent == null && flags != 0)
		{
			inputEvent = new InputEvent(flags);
		}
		if (inputEvent != null)
		{
			MousePosition = (inputEvent.MousePosition = new Vector2(_lastMousePosition.x, _lastMousePosition.y));
		}
		return inputEvent;
	}

	/// <summary>
	/// While a button or touch is held, the first frame creates the CursorEvent and later frames
	/// update it; the same object is returned every frame. On release it is ended once and dropped.
	/// With TurboMouse, holding the right button ends the gesture on each second frame.
	/// </summary>
	private InputEvent GetCursorInput(ref int flag)
	{
		InputEvent inputEvent = null;
		if (Input.GetMouseButton(0) || (Input.GetMouseButton(1) && TurboMouse) || Input.touchCount != 0)
		{
			DPad = false;
			UsingKeyboard = true;
			Memory.Set("$computerKeyboard", true);
			if (Input.GetMouseButtonDown(0) || (TurboMouse && Input.GetMouseButton(1)) || (Input.touchCount != 0 && Input.touches[0].phase == TouchPhase.Began))
			{
				flag |= (int)InputFlag.MOUSE_DOWN;
			}
			if (_cursorEvent == null)
			{
				_cursorEvent = new CursorEvent(flag);
			}
			else
			{
				_cursorEvent.Update(flag);
				if (TurboMouse && Input.GetMouseButton(1))
				{
					CursorEvent cursorEvent = _cursorEvent;
					_cursorEvent = null;
					inputEvent = cursorEvent.End(flag);
				}
			}
			if (_cursorEvent != null)
			{
				inputEvent = _cursorEvent;
			}
		}
		else if (_cursorEvent != null)
		{
			CursorEvent cursorEvent = _cursorEvent;
			_cursorEvent = null;
			inputEvent = cursorEvent.End(flag);
		}
		// Real pointer motion cancels any virtual offset set by SetVirtualMousePosition.
		if (_lastActualMousePousition != Instance.MouseInputPosition)
		{
			UsingKeyboard = true;
			Memory.Set("$computerKeyboard", true);
			VirtualMousePosition = Vector2.zero;
		}
		Vector3 worldPosition = Camera.main.ScreenToWorldPoint(Instance.MouseInputPosition + new Vector3(VirtualMousePosition.y, VirtualMousePosition.x, 0f));
		if (worldPosition != _lastMousePosition)
		{
			_lastMousePosition = worldPosition;
			_lastActualMousePousition = Instance.MouseInputPosition;
			flag |= (int)InputFlag.MOVE;
			DPad = false;
		}
		return inputEvent;
	}

	/// <summary>
	/// Stores the offset from the real pointer to the target's screen point, so the cursor resolves
	/// to the target until the real pointer moves.
	/// </summary>
	public void SetVirtualMousePosition(Vector3 position)
	{
		Vector3 offset = Camera.main.WorldToScreenPoint(position) - Instance.MouseInputPosition;
		VirtualMousePosition = new Vector2(offset.y, offset.x);
		_lastMousePosition = Camera.main.ScreenToWorldPoint(Instance.MouseInputPosition + new Vector3(VirtualMousePosition.y, VirtualMousePosition.x, 0f));
	}
}
