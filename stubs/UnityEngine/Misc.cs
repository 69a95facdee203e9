// Stand-in for Unity's engine: Time, Input, KeyCode, Screen, Camera, Application, SystemInfo, Debug and the
// inspector attributes (engine not rebuilt). The screen is fixed; input is set by EngineHost for one frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1f;

		internal static void Reset()
		{
			deltaTime = 0f;
			unscaledDeltaTime = 0f;
			time = 0f;
			unscaledTime = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		A = 97, D = 100, S = 115, T = 116, U = 117, W = 119, Y = 121,
		F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
		RightShift = 303, LeftShift = 304, RightAlt = 307, LeftAlt = 308,
	}

	public static class Input
	{
		// What the player does in one frame.
		internal sealed class FrameInput
		{
			internal readonly HashSet<int> mouseDown = new HashSet<int>();
			internal readonly HashSet<int> mouseUp = new HashSet<int>();
			internal readonly HashSet<int> mouseHeld = new HashSet<int>();
			internal readonly HashSet<string> buttonDown = new HashSet<string>();
			internal readonly HashSet<string> buttonUp = new HashSet<string>();
			internal readonly HashSet<string> buttonHeld = new HashSet<string>();
			internal readonly HashSet<KeyCode> keyDown = new HashSet<KeyCode>();
			internal readonly HashSet<KeyCode> keyUp = new HashSet<KeyCode>();
			internal readonly HashSet<KeyCode> keyHeld = new HashSet<KeyCode>();
			internal GameObject pointerOver;
			internal Vector3? pointer;
		}

		static FrameInput current = new FrameInput();
		static readonly List<FrameInput> pending = new List<FrameInput>();

		public static Vector3 mousePosition { get; internal set; }
		public static int touchCount { get; internal set; }

		public static bool GetButtonDown(string buttonName) { return current.buttonDown.Contains(buttonName); }
		public static bool GetButtonUp(string buttonName) { return current.buttonUp.Contains(buttonName); }
		public static bool GetButton(string buttonName) { return current.buttonHeld.Contains(buttonName); }
		public static bool GetMouseButtonDown(int button) { return current.mouseDown.Contains(button); }
		public static bool GetMouseButtonUp(int button) { return current.mouseUp.Contains(button); }
		public static bool GetMouseButton(int button) { return current.mouseHeld.Contains(button); }
		public static bool GetKeyDown(KeyCode key) { return current.keyDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return current.keyUp.Contains(key); }
		public static bool GetKey(KeyCode key) { return current.keyHeld.Contains(key); }

		// The input of the n-th coming frame (0 = the next frame to run).
		internal static FrameInput Upcoming(int n)
		{
			while (pending.Count <= n) {
				pending.Add(new FrameInput());
			}
			return pending[n];
		}

		// The object under the pointer in this frame (a touched object), or null.
		internal static GameObject PointerOver {
			get { return current.pointerOver; }
		}

		// A touch on OBJ: pressed in the next frame, released in the one after.
		internal static void QueueTap(Vector3 screenPosition, GameObject obj)
		{
			mousePosition = screenPosition;
			FrameInput down = Upcoming(0);
			down.pointerOver = obj;
			down.mouseDown.Add(0);
			down.mouseHeld.Add(0);
			down.buttonDown.Add("Fire1");
			down.buttonHeld.Add("Fire1");
			FrameInput up = Upcoming(1);
			up.pointerOver = obj;
			up.mouseUp.Add(0);
			up.buttonUp.Add("Fire1");
		}

		// A press on OBJ at FROM, held while the pointer moves to TO in STEPS frames, released in the frame after.
		internal static void QueueDrag(Vector3 from, Vector3 to, int steps, GameObject obj)
		{
			for (int i = 0; i <= steps + 1; i++) {
				FrameInput f = Upcoming(i);
				// Unity's mousePosition always has z 0. Here the pointer keeps whatever z the FROM
				// and TO points carry.
				f.pointer = Vector3.Lerp(from, to, Mathf.Min(i, steps) / (float)steps);
				f.pointerOver = i == 0 ? obj : null;
				if (i <= steps) {
					f.mouseHeld.Add(0);
					f.buttonHeld.Add("Fire1");
				}
			}
			Upcoming(0).mouseDown.Add(0);
			Upcoming(0).buttonDown.Add("Fire1");
			Upcoming(steps + 1).mouseUp.Add(0);
			Upcoming(steps + 1).buttonUp.Add("Fire1");
		}

		internal static void BeginFrame()
		{
			if (pending.Count > 0) {
				current = pending[0];
				pending.RemoveAt(0);
				if (current.pointer.HasValue) {
					mousePosition = current.pointer.Value;
				}
			}
			else {
				current = new FrameInput();
			}
		}

		internal static void EndFrame()
		{
			current = new FrameInput();
		}

		internal static void Reset()
		{
			pending.Clear();
			current = new FrameInput();
			mousePosition = Vector3.zero;
			touchCount = 0;
		}
	}

	public static class Screen
	{
		/// <summary>
		/// The screen is a fixed 1280 by 720 at 96 dpi, while Unity reports the actual window and
		/// display.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static float dpi { get { return 96f; } }
	}

	// An orthographic camera over the fixed screen.
	public sealed class Camera : Behaviour
	{
		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = 5f;

		public float aspect {
			get { return (float)Screen.width / Screen.height; }
		}

		public static Camera main {
			get {
				foreach (Component c in Engine.components) {
					Camera cam = c as Camera;
					if (cam != null && !cam.destroyed && cam.enabledFlag && cam.gameObject.activeInHierarchy && cam.gameObject.CompareTag("MainCamera")) {
						return cam;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// This stub always projects orthographically and ignores the camera's rotation, while
		/// Unity uses perspective when orthographic is false and follows rotation. For example,
		/// with orthographicSize 5 one world unit is 720 / 2 / 5 = 72 pixels, so world (1, 0) seen
		/// from a camera at the origin lands on (712, 360).
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 c = transform.position;
			float unit = Screen.height / 2f / orthographicSize;
			return new Vector3((position.x - c.x) * unit + Screen.width / 2f, (position.y - c.y) * unit + Screen.height / 2f, position.z - c.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 c = transform.position;
			float unit = Screen.height / 2f / orthographicSize;
			return new Vector3(c.x + (position.x - Screen.width / 2f) / unit, c.y + (position.y - Screen.height / 2f) / unit, c.z + position.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 c = transform.position;
			return new Vector3((position.x - c.x) / (2f * orthographicSize * aspect) + 0.5f, (position.y - c.y) / (2f * orthographicSize) + 0.5f, position.z - c.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (position.x - 0.5f) * 2f * orthographicSize * aspect, c.y + (position.y - 0.5f) * 2f * orthographicSize, c.z + position.z);
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
	}

	public static class Application
	{
		public static string persistentDataPath {
			get {
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if (string.IsNullOrEmpty(dir)) {
					dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "shopkeeper-game");
				}
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static RuntimePlatform platform {
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static string version {
			// This is a fixed value, while Unity returns the version set in the project's player
			// settings.
			get { return "1.0.0"; }
		}

		public static void OpenURL(string url)
		{
			// This only prints the link, while Unity opens it with the system's handler.
			Console.WriteLine("OpenURL: " + url);
		}
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier {
			get {
				// This is a hash of the machine name, while Unity reads an identifier from the
				// platform.
				using (MD5 md5 = MD5.Create()) {
					byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
					return Convert.ToHexString(hash).ToLowerInvariant();
				}
			}
		}

		public static string deviceModel {
			get { return "PC"; }
		}

		public static string operatingSystem {
			get { return Environment.OSVersion.ToString(); }
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Console.WriteLine(string.Format(format, args));
		}

		public static void LogWarning(object message)
		{
			Console.Error.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine(message);
		}

		public static void LogException(Exception exception)
		{
			Console.Error.WriteLine(exception.GetType().Name + ": " + exception.Message + Environment.NewLine + exception.StackTrace);
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public readonly string header;

		public HeaderAttribute(string header)
		{
			this.header = header;
		}
	}
}
