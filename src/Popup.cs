/*
 * Menu that accepts only select, tap and back input. Once it is more than a second old, select or
 * tap hides it, pops it and, if destroyOnPop is set, destroys it.
 */
using UnityEngine;

public class Popup : Menu {
	public bool destroyOnPop;
	private float creationTime = -1;
	
	protected override int InputFlags()
	{
		return (int)(InputFlag.SELECT | InputFlag.TAP | InputFlag.BACK | InputFlag.BACK_NO_KB);
    }
		
	public override void Awake() {
		creationTime = Time.time;
		base.Awake();
	}
	
	public override void HandleInput(InputEvent inputEvent) {	
		if (!Enabled) {
			return;
		}
		
		if (Time.time - creationTime > 1) {
			if (inputEvent.HasFlag(InputFlag.SELECT) || inputEvent.HasFlag(InputFlag.TAP)) {
				gameObject.SetActive(false);
				MenuManager.PopMenuIf(this);
				if (destroyOnPop) {
					Destroy(gameObject);
				}
			}
		}
	}
}
