/*
 * Static polling helpers that turn Unity's legacy Input key states into logical actions: confirm,
 * the four arrows, menu and back. Each action has three queries. Down is true only in the frame
 * the key goes down, Up only in the frame it is released, and Press is true while it is held.
 * Confirm and menu join several keys with OR, so any one of them counts, while the arrows and back
 * each read a single key. The results depend on the current frame, so callers must poll them every
 * frame, for example from Update.
 */
using System;
using UnityScript.Lang;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class InputManager : UnityEngine.MonoBehaviour
{
	public InputManager ()
	{
	}

    /// <summary>
    /// Is true in the frame any of the five confirm keys goes down: joystick button 0, keypad
    /// Enter, Return, Space or line feed.
    /// </summary>
    public static bool isKeyDownEnter (){
        return UnityEngine.Input.GetKeyDown (KeyCode.JoystickButton0) || UnityEngine.Input.GetKeyDown (KeyCode.KeypadEnter) || UnityEngine.Input.GetKeyDown (KeyCode.Return) || UnityEngine.Input.GetKeyDown (KeyCode.Space) || UnityEngine.Input.GetKeyDown (KeyCode.LineFeed);
    }

    /// <summary>
    /// Releasing any single confirm key returns true, even while another confirm key is still held.
    /// </summary>
    public static bool isKeyUpEnter (){
        return UnityEngine.Input.GetKeyUp (KeyCode.JoystickButton0) || UnityEngine.Input.GetKeyUp (KeyCode.KeypadEnter) || UnityEngine.Input.GetKeyUp (KeyCode.Return) || UnityEngine.Input.GetKeyUp (KeyCode.Space) || UnityEngine.Input.GetKeyUp (KeyCode.LineFeed);
    }

    public static bool isKeyPressEnter (){
        // Holding any one of the five confirm keys is enough; the chain returns false only when
        // none is held.
        return UnityEngine.Input.GetKey (KeyCode.JoystickButton0) || UnityEngine.Input.GetKey (KeyCode.KeypadEnter) || UnityEngine.Input.GetKey (KeyCode.Return) || UnityEngine.Input.GetKey (KeyCode.Space) || UnityEngine.Input.GetKey (KeyCode.LineFeed);
    }

    /// <summary>
    /// In the first frame of a press, both isKeyDownLeft and isKeyPressLeft return true; after that
    /// frame, only isKeyPressLeft stays true.
    /// </summary>
    public static bool isKeyDownLeft (){
        return UnityEngine.Input.GetKeyDown (KeyCode.LeftArrow);
    }

    public static bool isKeyUpLeft (){
        return UnityEngine.Input.GetKeyUp (KeyCode.LeftArrow);
    }

    public static bool isKeyPressLeft (){
        return UnityEngine.Input.GetKey (KeyCode.LeftArrow);
    }

	public static bool isKeyDownRight (){
        return UnityEngine.Input.GetKeyDown (KeyCode.RightArrow);
    }

    public static bool isKeyUpRight (){
        return UnityEngine.Input.GetKeyUp (KeyCode.RightArrow);
    }

    public static bool isKeyPressRight (){
        return UnityEngine.Input.GetKey (KeyCode.RightArrow);
    }

    public static bool isKeyDownUp (){
        return UnityEngine.Input.GetKeyDown (KeyCode.UpArrow);
    }

    public static bool isKeyUpUp (){
        return UnityEngine.Input.GetKeyUp (KeyCode.UpArrow);
    }

    public static bool isKeyPressUp (){
        return UnityEngine.Input.GetKey (KeyCode.UpArrow);
    }

    public static bool isKeyDownDown (){
        return UnityEngine.Input.GetKeyDown (KeyCode.DownArrow);
    }

    public static bool isKeyUpDown (){
        return UnityEngine.Input.GetKeyUp (KeyCode.DownArrow);
    }

    public static bool isKeyPressDown (){
        return UnityEngine.Input.GetKey (KeyCode.DownArrow);
    }

    /// <summary>
    /// Menu, Home and left Control all trigger the menu action; the Up and Press variants check the
    /// same three keys.
    /// </summary>
    public static bool isKeyDownMenu () {
		return UnityEngine.Input.GetKeyDown (KeyCode.Menu) || UnityEngine.Input.GetKeyDown (KeyCode.Home) || UnityEngine.Input.GetKeyDown (KeyCode.LeftControl);
    }

    public static bool isKeyUpMenu (){
        return UnityEngine.Input.GetKeyUp (KeyCode.Menu) || UnityEngine.Input.GetKeyUp (KeyCode.Home) || UnityEngine.Input.GetKeyUp (KeyCode.LeftControl);
    }

    public static bool isKeyPressMenu (){
		return UnityEngine.Input.GetKey (KeyCode.Menu) || UnityEngine.Input.GetKey (KeyCode.Home) || UnityEngine.Input.GetKey (KeyCode.LeftControl);
    }

    /// <summary>
    /// Back maps only to Escape, unlike confirm and menu, which accept several keys.
    /// </summary>
    public static bool isKeyDownBack (){
        return UnityEngine.Input.GetKeyDown(KeyCode.Escape);
    }

    public static bool isKeyUpBack (){
        return UnityEngine.Input.GetKeyUp(KeyCode.Escape);
    }

    public static bool isKeyPressBack (){
        return UnityEngine.Input.GetKey(KeyCode.Escape);
    }

	public virtual void Main () {}
}
