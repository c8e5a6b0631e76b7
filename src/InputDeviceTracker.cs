using UnityEngine;

// Remembers whether the last input came from the keyboard/mouse or a
// controller, so prompts can show the matching glyph text.
public static class InputDeviceTracker
{
    public enum Device
    {
        Keyboard,
        Controller
    }

    public static Device Current { get; private set; }

    public static void Poll()
    {
        if (!Input.anyKeyDown) return;

        for (KeyCode k = KeyCode.JoystickButton0; k <= KeyCode.JoystickButton19; k++)
        {
            if (Input.GetKeyDown(k))
            {
                Current = Device.Controller;
                return;
            }
        }
        Current = Device.Keyboard;
    }
}
