// Stand-in for Unity's Input System package (UnityEngine.InputSystem): each world has one keyboard
// with the keys src/ reads, pressed and released by the example and the tests. Leaves out devices,
// actions, events and every other key.
namespace UnityEngine.InputSystem
{
    public class KeyControl
    {
        public bool isPressed { get; set; }
    }

    public class Keyboard
    {
        public static Keyboard current => World.Current?.Keyboard;

        public readonly KeyControl wKey = new KeyControl(), aKey = new KeyControl(), sKey = new KeyControl(),
            dKey = new KeyControl(), upArrowKey = new KeyControl(), downArrowKey = new KeyControl(),
            leftArrowKey = new KeyControl(), rightArrowKey = new KeyControl(), leftShiftKey = new KeyControl(),
            rightShiftKey = new KeyControl();
    }
}
