using System.Collections.Generic;
using UnityEngine;
using Xunit;

// J20: keys, clicks and rebound keys reach the menus through InputActionManager and InputManager.
public class InputTests
{
	// Clicks the centre of a main menu line (the last is QUIT), then moves the mouse away again
	// (the mouse stays where it is through a restart, and later tests expect it off the menu).
	static void Click(int line)
	{
		BoxCollider2D box = MenuManager.ActiveMenu().GetComponent<RagePixelText>().textColliders[line].cursorCollider.GetComponent<BoxCollider2D>();
		Vector3 point = Camera.main.WorldToScreenPoint(box.transform.position + new Vector3(box.offset.x, box.offset.y, 0f));
		Player.Command("click " + (int)point.x + " " + (int)point.y);
		Input.SetMousePosition(Away);
	}

	// The main menu's last line is QUIT.
	static int QuitLine { get { return MenuManager.ActiveMenu().GetComponent<RagePixelText>().textColliders.Count - 1; } }

	static void DownToQuit()
	{
		while (!Player.Screen().Contains("highlighted: QUIT"))
			Player.Command("DownArrow");
	}

	static readonly Vector3 Away = new Vector3(Screen.width - 1, Screen.height - 1, 0);

	// To the main menu with the mouse away from it (the mouse stays where an earlier test left it).
	static void ToMainMenu(string data)
	{
		Input.SetMousePosition(Away);
		Launch.ToMainMenu(data);
	}

	[Fact]
	public void KeysClicksAndAReboundKeyDriveTheMainMenu()
	{
		string data = Launch.NewDataFolder();
		ToMainMenu(data);
		Player.Command("DownArrow");
		Assert.Contains("highlighted: NEW GAME", Player.Screen());
		Player.Command("listen KeyboardUse");
		Player.Command("E");
		DownToQuit();
		Player.Command("E");
		Assert.True(Engine.QuitRequested);

		// The binding is kept in PlayerPrefs and loaded at the next launch.
		ToMainMenu(data);
		DownToQuit();
		Player.Command("E");
		Assert.True(Engine.QuitRequested);

		ToMainMenu(data);
		Click(QuitLine);
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void BlockedInputReachesNoMenu()
	{
		ToMainMenu(Launch.NewDataFolder());
		try
		{
			InputManager.Blocked = true;
			Player.Command("DownArrow");
			Click(QuitLine);
			Assert.Contains("highlighted: CONTINUE", Player.Screen());
			Assert.False(Engine.QuitRequested);
		}
		finally
		{
			InputManager.Blocked = false;
		}
		Player.Command("DownArrow");
		Assert.Contains("highlighted: NEW GAME", Player.Screen());
	}

	[Fact]
	public void EscapeIsRejectedAsABindingAndEndsTheListening()
	{
		string data = Launch.NewDataFolder();
		ToMainMenu(data);
		DownToQuit();
		Player.Command("listen KeyboardUse");
		Player.Command("Escape");
		Player.Command("E");
		Assert.False(Engine.QuitRequested);
		Assert.False(PlayerPrefs.HasKey("ROMBindings"));
		Player.Command("Return");
		Assert.True(Engine.QuitRequested);
	}

	// Records the flags of every input event it is handed, and a swipe's distance.
	class Recorder : InputHandler
	{
		public readonly List<List<InputFlag>> Events = new List<List<InputFlag>>();
		public Vector3 SwipeDelta;
		protected override int InputFlags() { return (int)InputFlag.ALL; }

		public override void HandleInput(InputEvent inputEvent)
		{
			List<InputFlag> flags = new List<InputFlag>();
			foreach (InputFlag flag in System.Enum.GetValues(typeof(InputFlag)))
				if (flag != InputFlag.NONE && flag != InputFlag.ALL && inputEvent.HasFlag(flag))
					flags.Add(flag);
			Events.Add(flags);
			if (inputEvent.HasFlag(InputFlag.SWIPE))
				SwipeDelta = ((CursorEvent)inputEvent).Delta;
		}

		public bool Saw(params InputFlag[] together)
		{
			return Events.Exists(flags => System.Array.TrueForAll(together, flags.Contains));
		}
	}

	// Holds the left button at from, moves it to to after holdSeconds, releases it after moveSeconds more.
	static Recorder Gesture(Vector3 from, float holdSeconds, Vector3 to, float moveSeconds)
	{
		Recorder recorder = new GameObject("Recorder").AddComponent<Recorder>();
		Input.SetMousePosition(from);
		Engine.Step();
		recorder.Events.Clear();
		Input.SetMouseButton(0, true);
		Engine.Run(holdSeconds);
		Input.SetMousePosition(to);
		Engine.Run(moveSeconds);
		Input.SetMouseButton(0, false);
		Engine.Step();
		Object.Destroy(recorder.gameObject);
		Engine.Step();
		Input.SetMousePosition(Away);
		return recorder;
	}

	[Fact]
	public void MouseGesturesBecomeTapHoldDragAndSwipe()
	{
		ToMainMenu(Launch.NewDataFolder());
		Vector3 start = new Vector3(1000, 600, 0);

		Recorder tap = Gesture(start, 0.1f, start, 0.1f);
		Assert.True(tap.Saw(InputFlag.MOUSE_DOWN));
		Assert.True(tap.Saw(InputFlag.TAP));
		Assert.False(tap.Saw(InputFlag.HOLD));

		Recorder hold = Gesture(start, 0.6f, start, 0.1f);
		Assert.True(hold.Saw(InputFlag.HOLD));
		Assert.True(hold.Saw(InputFlag.RELEASE));
		Assert.False(hold.Saw(InputFlag.TAP));

		Recorder drag = Gesture(start, 0.6f, start - new Vector3(100, 0, 0), 0.2f);
		Assert.True(drag.Saw(InputFlag.DRAG_BEGIN));
		Assert.True(drag.Saw(InputFlag.DRAG_UPDATE));
		Assert.True(drag.Saw(InputFlag.DRAG_END));

		// A quick long stroke is a swipe, which also goes back.
		Recorder swipe = Gesture(start, 0.05f, start - new Vector3(400, 0, 0), 0.05f);
		Assert.True(swipe.Saw(InputFlag.SWIPE, InputFlag.BACK));
		Assert.False(swipe.Saw(InputFlag.TAP));
		Assert.Equal(-400f, swipe.SwipeDelta.x);
	}

	[Fact]
	public void MovementFollowsTheArrowAxes()
	{
		ToMainMenu(Launch.NewDataFolder());
		Movement mover = new GameObject("Mover").AddComponent<Movement>();
		Engine.Step();
		Input.SetKey(KeyCode.RightArrow, true);
		Input.SetKey(KeyCode.UpArrow, true);
		Engine.Run(1f);
		Input.SetKey(KeyCode.RightArrow, false);
		Input.SetKey(KeyCode.UpArrow, false);
		Engine.Run(0.5f);
		Assert.InRange(mover.transform.position.x, 9.5f, 10.5f);
		Assert.InRange(mover.transform.position.y, 9.5f, 10.5f);
	}
}
