// Stand-in for Unity's engine: scene loading (engine not rebuilt). Scenes are not written: loading scene NAME
// ends the scene's objects and creates a game object NAME carrying the MonoBehaviour class of that name.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		readonly string sceneName;

		internal Scene(string name)
		{
			sceneName = name;
		}

		public string name {
			get { return sceneName; }
		}

		public bool IsValid()
		{
			return sceneName != null;
		}
	}

	public static class SceneManager
	{
		internal static string activeSceneName;
		internal static string pendingScene;
		static bool loading;

		public static Scene GetActiveScene()
		{
			return new Scene(activeSceneName);
		}

		// During a frame the load happens at the frame's end; outside a frame, at once.
		public static void LoadScene(string sceneName)
		{
			if (Engine.inFrame || loading) {
				pendingScene = sceneName;
			}
			else {
				Load(sceneName);
			}
		}

		internal static void LoadPending()
		{
			if (pendingScene != null) {
				string n = pendingScene;
				pendingScene = null;
				Load(n);
			}
		}

		internal static bool Load(string sceneName)
		{
			Type type = Engine.FindMonoBehaviourType(sceneName);
			if (type == null) {
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: no MonoBehaviour class of that name.");
				return false;
			}
			loading = true;
			try {
				foreach (GameObject go in Engine.objects.ToArray()) {
					if (!go.destroyed && go.transform.parentRef == null && !go.dontDestroyOnLoad && !go.isPrefabAsset) {
						Engine.DestroyNow(go);
					}
				}
				activeSceneName = sceneName;
				if (Camera.main == null) {
					GameObject cam = new GameObject("MainCamera");
					cam.tag = "MainCamera";
					cam.transform.position = new Vector3(0f, 0f, -10f);
					Camera c = cam.AddComponent<Camera>();
					c.orthographic = true;
					c.orthographicSize = 5f;
				}
				if (EventSystem.current == null) {
					Debug.LogError("No EventSystem could be created.");
				}
				GameObject root = new GameObject(sceneName);
				root.isPlaceholder = true;
				Placeholders.AddFilled(root, type, 0);
			}
			finally {
				loading = false;
			}
			return true;
		}
	}
}
