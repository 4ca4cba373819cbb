using System;
using UnityEngine;

/// <summary>
/// A key binding set in the inspector: the key and whether it fires on the press frame, the
/// release frame or every frame it is held. KeyCode.None never fires.
/// </summary>
[Serializable]
public class KeyEvent
{
	[SerializeField]
	public KeyCode keyCode = KeyCode.None;

	[SerializeField]
	public KeyState keyState = KeyState.Down;

	public bool IsCurrentEvent()
	{
		if (keyCode == KeyCode.None)
		{
			return false;
		}

		switch (keyState)
		{
			case KeyState.Down:
				return Input.GetKeyDown(keyCode);
			case KeyState.Up:
				return Input.GetKeyUp(keyCode);
			case KeyState.Hold:
				return Input.GetKey(keyCode);
			default:
				return false;
		}
	}
}
