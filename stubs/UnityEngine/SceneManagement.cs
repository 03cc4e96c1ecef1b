// Stand-in for the game engine's scene manager: a scene load runs the builder that the host
// registered under the scene's name (Engine.RegisterScene), on the next frame, as the engine does.
namespace UnityEngine.SceneManagement {

	public enum LoadSceneMode { Single, Additive }

	public static class SceneManager {
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.QueueSceneLoad(sceneName, mode == LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Engine.QueueSceneLoad(sceneName, mode == LoadSceneMode.Single); }
		public static bool UnloadScene(string sceneName) { Engine.UnloadScene(sceneName); return true; }
	}
}
