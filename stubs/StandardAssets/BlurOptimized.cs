// Stand-in for Unity's Standard Assets image effect BlurOptimized: a camera effect switched on and off; nothing is drawn.
using System.Runtime.CompilerServices;

namespace UnityStandardAssets.ImageEffects
{
	/// <summary>
	/// Unity's BlurOptimized settings (downsample, blurSize, blurIterations, blurType) do not exist
	/// here.
	/// </summary>
	public class BlurOptimized : UnityEngine.MonoBehaviour
	{
		[ModuleInitializer]
		internal static void Register() { UnityEngine.Serialisation.RegisterLibrary(typeof(BlurOptimized)); }
	}
}
