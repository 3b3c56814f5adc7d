// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout): nothing is drawn. Each OnGUI pass
// records its controls in order, with their text and whether they are enabled, as the current
// world's Screen, and answers the clicks and typing queued on that world. Leaves out layout,
// styles, events and every control src/ does not call.
namespace UnityEngine
{
    public class GUIStyle { }

    public class GUISkin
    {
        public GUIStyle box = new GUIStyle();
    }

    public class GUILayoutOption { }

    public static class GUI
    {
        public static bool enabled = true;
        public static GUISkin skin { get; } = new GUISkin();

        public static void Box(Rect position, string text) => Draw("box", text);

        public static void Label(Rect position, string text) => Draw("label", text);

        /// <summary>True once when a click on this label is queued on the world and the button is enabled.</summary>
        public static bool Button(Rect position, string text)
        {
            Draw("button", text);
            return enabled && World.Current.Clicks.Remove(text);
        }

        internal static void Draw(string kind, string text) =>
            World.Current.Screen.Add(kind + (enabled ? "" : " (disabled)") + ": " + text);
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect, GUIStyle style) { }

        public static void EndArea() { }

        public static void Space(float pixels) { }

        public static void Label(string text, params GUILayoutOption[] options) => GUI.Draw("label", text);

        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Button(default, text);

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            World world = World.Current;
            if (GUI.enabled && world.TypedText != null)
            {
                text = world.TypedText;
                world.TypedText = null;
            }
            GUI.Draw("field", text);
            return text;
        }

        public static GUILayoutOption Height(float height) => new GUILayoutOption();
    }
}
