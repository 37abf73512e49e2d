// Stand-in for InControl: the device list the host fills and the one button the fixes read.
using System.Collections.Generic;

namespace InControl
{
    public class InputControl
    {
        public bool WasPressed { get; set; }
    }

    public class InputDevice
    {
        public static readonly InputDevice Null = new InputDevice();
        public InputControl Action2 { get; } = new InputControl();
    }

    public static class InputManager
    {
        public static readonly List<InputDevice> ActiveDevices = new List<InputDevice>();
    }
}
