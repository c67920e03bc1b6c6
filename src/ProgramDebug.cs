using System.Reflection;
using UnityEngine;

public static partial class Program
{
	// The debug tools on their hosts: MoonBug's console (`moonbug` shows it, `moonbug ID` or `moonbug NAME`, a FuncId_ of
	// MoonBugHelper, presses one of its functions), the camera filter test on the main camera with its panel of buttons.
	private static void BuildDebug()
	{
		EngineLoop.Commands["moonbug"] = MoonBugCommand;
		GameObject camera = CameraController.Instance.mainCamera.gameObject;
		camera.tag = "MainCamera";
		DebugCameraFXManager filters = camera.AddComponent<DebugCameraFXManager>();
		UIPanel panel = Widget<UIPanel>(UI.Instance.transform, "CameraFXDebug");
		panel.depth = 80;
		foreach (string button in new[] { "PrevFilter", "NextFilter", "ClearFilter" })
		{
			Widget<UILabel>(Button(panel, button, filters, button, null), "Label").text = button;
		}
		panel.gameObject.SetActive(false);
	}

	private static void MoonBugCommand(string args)
	{
		int id;
		FieldInfo named = typeof(MoonBugHelper).GetField("FuncId_" + args);
		if (args.Length == 0)
		{
			MoonBug.Show();
		}
		else if (!(named != null ? MoonBug.CallFunction((int)named.GetValue(null)) : int.TryParse(args, out id) && MoonBug.CallFunction(id)))
		{
			EngineLoop.Out.WriteLine("moonbug: no function " + args);
		}
	}

	// The level's layers laid out for their authors away behind the track, apart from the layer assets the track is built
	// from: none shown until LayerDevelopmentHelper shows them one at a time (tap LayerDevelopmentHelper.CycleNext ...).
	private static void BuildLayerDevelopment(Transform layers, Transform scene)
	{
		GameObject development = Object.Instantiate(layers.gameObject, scene);
		development.name = "Layer Development";
		development.transform.position = new Vector3(0f, 0f, -1000f);
		foreach (Transform layer in development.transform)
		{
			layer.gameObject.SetActive(false);
		}
		development.AddComponent<LayerDevelopmentHelper>();
	}
}
