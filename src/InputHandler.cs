/*
 * Base for input receivers: each registers with InputManager in Awake and unregisters on destroy
 * if still registered. InputManager asks GetInputFlags whether the handler cares about an event; a
 * disabled handler returns 0 and gets nothing.
 */
using UnityEngine;

public abstract class InputHandler : MonoBehaviour
{
	public bool registered;

	protected bool shouldDestroy;

	public virtual bool Enabled { get; set; }

	public virtual void Awake()
	{
		Enabled = true;
		InputManager.RegisterHandler(this);
	}

	private void OnApplicationQuit()
	{
		// Clearing this stops OnDestroy from calling InputManager during application shutdown.
		registered = false;
	}

	protected virtual void OnDestroy()
	{
		shouldDestroy = true;
		if (registered)
		{
			InputManager.UnregisterHandler(this);
		}
	}

	public virtual int GetInputFlags()
	{
		if (!Enabled)
		{
			return 0;
		}
		return InputFlags();
	}

	protected abstract int InputFlags();

	public abstract void HandleInput(InputEvent inputEvent);
}
