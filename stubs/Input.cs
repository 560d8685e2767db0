// A stand-in for Unity's Input System, UI image and TextMeshPro label: the host sets the pointer
// positions and the callback's phase; no real device is read. Only the members HexGame calls.
namespace UnityEngine.InputSystem
{
    public class Vector2Control
    {
        public Vector2 value;

        public Vector2 ReadValue() => value;
    }

    public class Pointer
    {
        public Vector2Control position { get; } = new();
    }

    public class Mouse : Pointer
    {
        public static Mouse current;
    }

    public class Touchscreen : Pointer
    {
        public static Touchscreen current;
    }

    public class InputAction
    {
        public struct CallbackContext
        {
            public bool performed { get; init; }
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Color color;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Component
    {
        public string text;
    }
}
