/*
 * Carries one frame's input as a bit set of InputFlag values plus the cursor's world position.
 */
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
		return (Flags & (int)flagType) == (int)flagType;
	}

	internal void SetFlags(int newFlags)
	{
		Flags = newFlags;
	}
}
