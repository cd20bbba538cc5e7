// The host's side of a run, for the program and the tests alike: Boot loads the boot scene and runs frames until
// the game has started; Run plays one input command. Frames run at a simulated 60 a second (UnityEngine.Engine).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Lean;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Host
{
	public static class Game
	{
		/// <summary>Frames Boot runs at most before giving up: two simulated minutes.</summary>
		public const int BootFrameLimit = 120 * 60;

		const int DragFrames = 20;

		static bool s_WasStarted;

		/// <summary>GameInit has seen the scene controller's progress reach 1 (its started state).</summary>
		public static bool Started
		{
			get
			{
				Type type = Wire.GameType("GameInit");
				UnityEngine.Object init = type == null ? null : UnityEngine.Object.FindObjectOfType(type);
				return init != null && Wire.Get(init, "m_Started") is bool started && started;
			}
		}

		/// <summary>Registers the scenes, loads the boot scene and runs frames until the game has started, has quit,
		/// or the frame limit has passed. True once started.</summary>
		public static bool Boot(int frameLimit = BootFrameLimit)
		{
			s_WasStarted = false;
			Scenes.Register();
			SceneManager.LoadScene(Scenes.Boot);
			for (int i = 0; i < frameLimit && !s_WasStarted && !Engine.HasQuit; i++)
				Tick(1);
			if (!s_WasStarted)
				Console.WriteLine(Engine.HasQuit ? "[host] the game quit before it started" : "[host] not started after " + Time.realtimeSinceStartup.ToString("0.##", CultureInfo.InvariantCulture) + " s");
			return s_WasStarted;
		}

		/// <summary>Runs frames, reporting when the game reaches its started state (again, after a resume).</summary>
		public static void Tick(int frames)
		{
			for (int i = 0; i < frames && !Engine.HasQuit; i++)
			{
				Engine.Step();
				bool started = Started;
				if (started && !s_WasStarted)
					Console.WriteLine("[host] game started");
				s_WasStarted = started;
			}
		}

		/// <summary>Runs the frames of that many seconds at the engine's pace, 60 a second of wall time, so that the
		/// game's timers, which keep the real clock across saves, see the same time pass as the simulated clock.</summary>
		public static void Wait(float seconds)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			int frames = (int)Math.Ceiling(seconds * 60f - 0.001f);
			for (int i = 1; i <= frames && !Engine.HasQuit; i++)
			{
				Tick(1);
				int ahead = (int)(i * 1000L / 60 - clock.ElapsedMilliseconds);
				if (ahead > 0)
					System.Threading.Thread.Sleep(ahead);
			}
		}

		/// <summary>One input command (see the README): click, hold, tap, pinch, drag, where, wait, pause, resume, quit. False once the game has quit.</summary>
		public static bool Run(string command)
		{
			string[] words = command.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#"))
				return !Engine.HasQuit;
			Console.WriteLine("[host] > " + string.Join(" ", words));
			try
			{
				switch (words[0])
				{
					case "click" when words.Length >= 2:
						Click(words[1], words.Length > 2 ? words[2] : null, words.Skip(3).ToArray());
						break;
					case "hold" when words.Length == 3:
						Hold(words[1], float.Parse(words[2], CultureInfo.InvariantCulture));
						break;
					case "tap" when words.Length == 2:
						Tap(words[1]);
						break;
					case "pinch" when words.Length == 3:
						Pinch(words[1], float.Parse(words[2], CultureInfo.InvariantCulture));
						break;
					case "where" when words.Length >= 2:
						Where(string.Join(" ", words.Skip(1)));
						break;
					case "drag" when words.Length == 3:
						Drag(words[1], words[2]);
						break;
					case "wait" when words.Length == 2:
						Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
						break;
					case "pause":
						Engine.Pause(true);
						Tick(1);
						break;
					case "resume":
						Engine.Pause(false);
						Tick(1);
						break;
					case "quit":
						Engine.Quit();
						break;
					default:
						Console.WriteLine("[host] unknown command; commands: click NAME [METHOD [ARG...]], hold NAME SECONDS, tap NAME, pinch NAME SCALE, drag NAME NAME, where NAME, wait SECONDS, pause, resume, quit");
						break;
				}
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException)
			{
				Console.WriteLine("[host] " + e.Message);
			}
			if (Engine.HasQuit)
				Console.WriteLine("[host] the game has quit");
			return !Engine.HasQuit;
		}

		// --- UI ---

		static void Click(string name, string method, string[] args)
		{
			GameObject go = Wire.Find(name);
			if (go == null)
				return;
			if (method != null)
				Call(go, method, args);
			else
			{
				var data = Pointer(go);
				if (!ExecuteEvents.Execute(go, data, ExecuteEvents.pointerClickHandler))
				{
					bool down = ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler);
					bool up = ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
					if (!down && !up)
						Console.WriteLine("[host] " + name + " takes no clicks");
				}
			}
			Tick(1);
		}

		/// <summary>A finger held on a UI control: its pointer-down handlers, the frames of that many seconds, its
		/// pointer-up handlers (a tooltip's hold). On a world object (one without pointer handlers), a finger held
		/// still on it: Lean Touch sees it go down, stay and go up, its ray hitting the object's collider.</summary>
		static void Hold(string name, float seconds)
		{
			GameObject go = Wire.Find(name);
			if (go == null)
				return;
			var data = Pointer(go);
			if (!go.GetComponents<Component>().Any(c => c is IPointerDownHandler))
			{
				Collider collider = ColliderOf(go);
				if (collider == null)
					Console.WriteLine("[host] " + name + " has no collider: the finger holds nothing");
				Physics.PointedCollider = collider;
				Vector2 p = ScreenPoint(go);
				LeanTouch.SimulateDrag(p, p, Math.Max(1, (int)Math.Ceiling(seconds * 60f - 0.001f)));
				Wait(seconds);
				for (int i = 0; i < 30 && LeanTouch.IsSimulating; i++)
					Tick(1);
				Tick(1);
				Physics.PointedCollider = null;
				return;
			}
			ExecuteEvents.Execute(go, data, ExecuteEvents.pointerDownHandler);
			Wait(seconds);
			ExecuteEvents.Execute(go, data, ExecuteEvents.pointerUpHandler);
			Tick(1);
		}

		/// <summary>The public handler METHOD of a component of the object, as a control's persistent listener calls
		/// it (or an inspector button's method, as the editor calls it). Arguments are converted to the parameters' types; an object parameter takes the live object so named,
		/// else the prefab (plain view) of the component type so named.</summary>
		static void Call(GameObject go, string method, string[] args)
		{
			foreach (Component c in go.GetComponents<Component>())
			{
				// Public handlers, and the methods the inspector shows as buttons ([Button]), which the editor calls.
				MethodInfo m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.Where(x => x.IsPublic || x.GetCustomAttributes().Any(a => a.GetType().Name == "ButtonAttribute"))
					.FirstOrDefault(x => x.Name == method && x.GetParameters().Count(p => !p.IsOptional) <= args.Length && args.Length <= x.GetParameters().Length);
				if (m == null)
					continue;
				ParameterInfo[] ps = m.GetParameters();
				object[] values = ps.Select((p, i) => i < args.Length ? Argument(args[i], p.ParameterType) : p.DefaultValue).ToArray();
				try
				{
					m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, values, null);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				return;
			}
			Console.WriteLine("[host] no public method " + method + " with " + args.Length + " argument(s) on " + go.name);
		}

		static object Argument(string text, Type type)
		{
			if (type == typeof(string))
				return text;
			if (type.IsEnum)
				return Enum.Parse(type, text, true);
			if (type.IsPrimitive)
				return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = GameObject.Find(text) ?? Wire.Prefab(text, text);
				if (go == null)
					throw new ArgumentException("no object or prefab " + text);
				return type == typeof(GameObject) ? go : go.GetComponents<Component>().FirstOrDefault(type.IsInstanceOfType);
			}
			throw new ArgumentException("can't pass " + text + " as " + type.Name);
		}

		static PointerEventData Pointer(GameObject go) =>
			new PointerEventData { position = ScreenPoint(go), pointerCurrentRaycast = new RaycastResult { gameObject = go } };

		// --- world ---

		static Vector2 ScreenPoint(GameObject go)
		{
			Collider collider = ColliderOf(go);
			Vector3 world = collider != null ? collider.bounds.center : go.transform.position;
			// The view the player sees: the room zoom camera while it is on (it draws over the hotel's), else the main one.
			GameObject zoom = GameObject.Find("RoomZoomCamera");
			Camera camera = zoom != null && zoom.GetComponent<Camera>() is Camera zoomed && zoomed.enabled ? zoomed : Camera.main;
			if (camera == null)
				return new Vector2(UnityEngine.Screen.width * 0.5f, UnityEngine.Screen.height * 0.5f);
			Vector3 screen = camera.WorldToScreenPoint(world);
			return new Vector2(screen.x, screen.y);
		}

		static Collider ColliderOf(GameObject go) => go.GetComponent<Collider>() ?? go.GetComponentInChildren<Collider>();

		/// <summary>A finger taps the object's screen position and the ray from it hits the object's collider.</summary>
		static void Tap(string name)
		{
			GameObject go = Wire.Find(name);
			if (go == null)
				return;
			Collider collider = ColliderOf(go);
			if (collider == null)
				Console.WriteLine("[host] " + name + " has no collider: the tap hits nothing");
			Physics.PointedCollider = collider;
			LeanTouch.SimulateTap(ScreenPoint(go));
			for (int i = 0; i < 30 && LeanTouch.IsSimulating; i++)
				Tick(1);
			Tick(1);
			Physics.PointedCollider = null;
		}

		/// <summary>Two fingers on either side of the object's screen position move apart (SCALE above 1) or together
		/// until their distance is SCALE times what it was.</summary>
		static void Pinch(string name, float scale)
		{
			GameObject go = Wire.Find(name);
			if (go == null)
				return;
			Vector2 centre = ScreenPoint(go), half = new Vector2(50f, 0f);
			LeanTouch.SimulateDrag(centre - half, centre - half * scale, DragFrames);
			LeanTouch.SimulateDrag(centre + half, centre + half * scale, DragFrames);
			for (int i = 0; i < DragFrames + 30 && LeanTouch.IsSimulating; i++)
				Tick(1);
			Tick(1);
		}

		/// <summary>Prints the object's world position (a name may hold spaces: "where Main Camera").</summary>
		static void Where(string name)
		{
			GameObject go = Wire.Find(name);
			if (go != null)
				Console.WriteLine("[host] " + name + " at " + string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})",
					go.transform.position.x, go.transform.position.y, go.transform.position.z));
		}

		/// <summary>A UI drag (begin, drag, end handlers) when the first object takes one, else a finger drag; the
		/// pointer is over the first object, then over the second for the second half of the drag. A UI drag into the
		/// world is a finger drag as well.</summary>
		static void Drag(string from, string to)
		{
			GameObject a = Wire.Find(from), b = Wire.Find(to);
			if (a == null || b == null)
				return;
			Vector2 pa = ScreenPoint(a), pb = ScreenPoint(b);
			Physics.PointedCollider = ColliderOf(a);
			if (a.GetComponents<Component>().Any(c => c is IBeginDragHandler || c is IDragHandler))
			{
				var data = Pointer(a);
				// Into the world (an object under no canvas), the same touch is a finger that Lean Touch sees too:
				// over the UI for the first half, over the world for the second.
				if (b.GetComponentInParent<Canvas>() == null)
					LeanTouch.SimulateDrag(pa, pb, DragFrames, DragFrames / 2 + 1);
				ExecuteEvents.Execute(a, data, ExecuteEvents.pointerDownHandler);
				ExecuteEvents.Execute(a, data, ExecuteEvents.beginDragHandler);
				Tick(1);
				for (int i = 1; i <= DragFrames; i++)
				{
					bool over = i > DragFrames / 2;
					if (over)
						Physics.PointedCollider = ColliderOf(b);
					data.position = pa + (pb - pa) * ((float)i / DragFrames);
					data.pointerCurrentRaycast = new RaycastResult { gameObject = over ? b : a };
					ExecuteEvents.Execute(a, data, ExecuteEvents.dragHandler);
					Tick(1);
				}
				ExecuteEvents.Execute(a, data, ExecuteEvents.endDragHandler);
				ExecuteEvents.Execute(a, data, ExecuteEvents.pointerUpHandler);
				Tick(1);
			}
			else
			{
				LeanTouch.SimulateDrag(pa, pb, DragFrames);
				for (int i = 0; i < DragFrames + 30 && LeanTouch.IsSimulating; i++)
				{
					if (i == DragFrames / 2)
						Physics.PointedCollider = ColliderOf(b);
					Tick(1);
				}
				Tick(1);
			}
			Physics.PointedCollider = null;
		}
	}
}
