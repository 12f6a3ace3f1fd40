using UnityEngine;

public class InputEvent
{
	internal int Flags;

	public Vector2 MousePosition;

	public InputEvent(int flags)
	{
		SetFlags(flags);
	}

	public bool HasFlag(InputFlag flagType)
	{
		int num = Flags & (int)flagType;
		return num == (int)flagType;
	}

	internal void SetFlags(int newFlags)
	{
		Flags = newFlags;
	}
}
