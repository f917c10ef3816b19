// Plain stand-in for the post-processing package's graphics helper (UnityEngine.PostProcessing),
// written from how the game's scripts call it.
namespace UnityEngine.PostProcessing
{
	public static class GraphicsUtils
	{
		public static void Destroy(Object obj)
		{
			Object.Destroy(obj);
		}
	}
}
