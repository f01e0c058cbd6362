// Stand-in for the Unity engine's scene loading (no rendering): the host rebuilds the scene.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		/// <summary>Like Unity, the scene is replaced at the end of the current frame.</summary>
		public static void LoadScene(int sceneBuildIndex) => Player.pendingSceneLoad = sceneBuildIndex;
	}
}
