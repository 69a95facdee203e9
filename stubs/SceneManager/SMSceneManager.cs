// Stand-in for the SMSceneManager scene-transition asset (namespace SceneManagerExample): loads scenes through UnityEngine.SceneManagement, transitions not drawn.
using UnityEngine.SceneManagement;

namespace SceneManagerExample
{
	/// <summary>A scene-manager configuration, known by its asset name.</summary>
	public class SMSceneConfiguration
	{
		public readonly string name;

		public SMSceneConfiguration(string name)
		{
			this.name = name;
		}
	}

	public static class SMSceneConfigurationLoader
	{
		/// <summary>The configuration named configurationName (it has no settings the game reads).</summary>
		public static SMSceneConfiguration LoadActiveConfiguration(string configurationName)
		{
			return new SMSceneConfiguration(configurationName);
		}
	}

	/// <summary>Changes scenes; the transition prefab is kept but no transition is drawn.</summary>
	public class SMSceneManager
	{
		public readonly SMSceneConfiguration configuration;

		/// <summary>Resources path of the transition prefab to play between scenes.</summary>
		public string TransitionPrefab;

		public SMSceneManager(SMSceneConfiguration configuration)
		{
			this.configuration = configuration;
		}

		public void LoadScreen(string screenName)
		{
			SceneManager.LoadScene(screenName);
		}
	}
}
