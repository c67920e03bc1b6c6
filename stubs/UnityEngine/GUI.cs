// Stand-in for Unity's immediate-mode GUI (debug windows): there is no screen here, so nothing is drawn or clicked.
namespace UnityEngine
{
	public static class GUI
	{
		public static void DragWindow() { }
	}

	public static class GUILayout
	{
		public static void Label(string text) { }
		public static bool Button(string text) { return false; }
		public static void Space(float pixels) { }
		public static void BeginVertical(string style) { }
		public static void EndVertical() { }
	}
}
