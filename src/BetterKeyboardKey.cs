/*
 * Implements one on-screen keyboard key that shows its label with a RagePixelText and reports
 * hover, exit and click to its BetterKeyboardMenu. One of the two InitKey overloads must run
 * first, because AddRageText reads the sprite sheet from MyKeyboard. The character overload makes
 * a key that types keyChar, and the string overload makes a data key that reports a manager type.
 * Cursor clicks go through PressKey, which ignores presses made too soon after the keyboard opened
 * and then plays a sound and sends either the character or the manager type.
 */
using UnityEngine;
using System;

public class BetterKeyboardKey : MonoBehaviour
{
	public Collider2D boxCollider;
	public string keyString;
	public char keyChar;
	public bool isStringKey;
	public BetterKeyboardKey UpKey;
	public BetterKeyboardKey DownKey;
	public BetterKeyboardKey LeftKey;
	public BetterKeyboardKey RightKey;
	public BetterKeyboardMenu MyKeyboard;
	public bool IsDataKey;
	public BetterKeyboardMenu.DataManagerTypes managerType;
	public RagePixelText rageText;

	/// <summary>
	/// Sets up a character key. MyKeyboard is assigned first because AddRageText reads its sprite
	/// sheet.
	/// </summary>
	public void InitKey (Vector3 inLocalPos, char inChar, BetterKeyboardMenu inKeyboard)
	{
		MyKeyboard = inKeyboard;
		IsDataKey = false;
		isStringKey = false;
		keyChar = inChar;
		AddRageText ();
		rageText.SetText (keyChar.ToString ());
		AddCursorCollider ();
		transform.localPosition = inLocalPos;
		transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Sets up a data key, whose label is the whole string and whose press reports inDataType
	/// instead of a character.
	/// </summary>
	public void InitKey (Vector3 inLocalPos, string inString, BetterKeyboardMenu.DataManagerTypes inDataType, BetterKeyboardMenu inKeyboard)
	{
		MyKeyboard = inKeyboard;
		IsDataKey = true;
		isStringKey = true;
		keyString = inString;
		managerType = inDataType;
		AddRageText ();
		rageText.SetText (inString);
		AddCursorCollider ();
		transform.localPosition = inLocalPos;
		transform.localScale = Vector3.one;
	}

	void AddRageText ()
	{
		rageText = gameObject.AddComponent<RagePixelText> ();
		rageText.spriteSheet = MyKeyboard.spriteSheet;
	}

	/// <summary>
	/// Reuses an existing CursorCollider if there is one. Otherwise it adds a box collider, sets it
	/// to 10 by 10 when its automatic width is under 12, and registers it. The handlers are
	/// assigned rather than added, so a second call replaces them. Each handler acts only for this
	/// key's own object.
	/// </summary>
	void AddCursorCollider ()
	{
		GameObject go = this.gameObject;
		CursorCollider c = go.GetComponent<CursorCollider> ();
		if (c == null) {
			BoxCollider2D box = go.AddComponent<BoxCollider2D> ();
			
			if (box.size.x < 12) {
				box.size = new Vector2 (10, 10);
			}				
			c = go.AddComponent<CursorCollider> ();
			c.Colliders.Add (box);
		}
		c.OnMouseEnter = (GameObject enteredObject) => {
			if (enteredObject == this.gameObject) {
				MyKeyboard.HighlightLetter (this);
			}
		};
		c.OnMouseExit = (GameObject exitedObject) => {
			if (exitedObject == this.gameObject) {
				MyKeyboard.DeHighlightLetter (this);
				RemoveKeyHighlight ();
			}
		};
		c.OnMouseClick = (GameObject clickedObject) => {
			if (clickedObject == this.gameObject) {
				PressKey ();
			}
		};		
	}

	/// <summary>
	/// Presses less than one second after timeKeyboardOpened are dropped. With the keyboard opened
	/// at 5.2, a press at 6.0 is ignored and a press at 6.3 goes through.
	/// </summary>
	public void PressKey ()
	{
		if (Time.time - MyKeyboard.timeKeyboardOpened < 1f) {
			return;
		}
		AudioManager.Instance.PlaySound ("Type");

		if (IsDataKey) {
			MyKeyboard.DataManagementTypeEntered (managerType);
		} else {
			MyKeyboard.CharacterTyped (keyChar);
		}
	}

	/// <summary>
	/// The text and colour depend on the kind of key: data keys show keyString and character keys
	/// show keyChar. RemoveKeyHighlight restores the matching normal colour.
	/// </summary>
	public void HighlightKey ()
	{
		if (IsDataKey) {
			rageText.SetText ("<color=255,255,255>" + keyString + "</color>");
		} else {
			rageText.SetText ("<color=255,255,0>" + keyChar + "</color>");
		}
	}

	public void RemoveKeyHighlight ()
	{
		if (IsDataKey) {
			rageText.SetText ("<color=252,143,255>" + keyString + "</color>");
		} else {
			rageText.SetText ("<color=255,255,255>" + keyChar + "</color>");
		}
	}
}
