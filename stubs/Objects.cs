// Stand-in for Unity's objects, components and assets (not Unity's code): only what the scripts and the start call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		private static int _lastID;
		internal int _id = ++_lastID;
		internal bool _destroyed;
		public string name;

		public int GetInstanceID() => _id;

		private static Object Alive(Object o) => (o is null || o._destroyed) ? null : o;
		public static bool operator ==(Object a, Object b) => ReferenceEquals(Alive(a), Alive(b));
		public static bool operator !=(Object a, Object b) => !(a == b);

		internal Object Copy()
		{
			Object copy = (Object)MemberwiseClone();
			copy._id = ++_lastID;
			return copy;
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Engine.Instantiate(original, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Instantiate(original, position, rotation);
		public static void Destroy(Object obj) => Engine._doomed.Add(obj);
		public static T[] FindObjectsOfType<T>() where T : Component => Engine._objects.Where(o => o.activeInHierarchy).SelectMany(o => o._components.OfType<T>()).ToArray();
	}

	public class GameObject : Object
	{
		internal List<Component> _components = new List<Component>();
		public Transform transform;
		public string tag;
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Engine._objects.Add(this);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			// The new component gets no Awake until the next Engine.Frame, SetActive or
			// Instantiate. Unity calls Awake inside AddComponent when the object is active.
			T component = new T { gameObject = this };
			_components.Add(component);
			return component;
		}

		public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

		public void SetActive(bool value)
		{
			activeSelf = value;
			Engine.Wake(this);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => transform.Hierarchy().Where(t => t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject._components.OfType<T>()).ToArray();
	}

	public class Transform : Component, IEnumerable
	{
		private Transform _parent;
		internal List<Transform> _children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get => _parent;
			// Setting parent keeps localPosition and localRotation, so the world pose jumps.
			// Unity's parent setter keeps the world pose instead.
			set
			{
				_parent?._children.Remove(this);
				_parent = value;
				_parent?._children.Add(this);
			}
		}

		public Vector3 position
		{
			get => (_parent == null) ? localPosition : _parent.TransformPoint(localPosition);
			set => localPosition = (_parent == null) ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
		}

		public Quaternion rotation
		{
			get => (_parent == null) ? localRotation : _parent.rotation * localRotation;
			set => localRotation = (_parent == null) ? value : Quaternion.Inverse(_parent.rotation) * value;
		}

		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
		public Vector3 up => rotation * Vector3.up;
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 right => rotation * Vector3.right;

		/// <summary>
		/// localScale is ignored here and in position. Unity's TransformPoint also applies scale.
		/// </summary>
		public Vector3 TransformPoint(Vector3 point) => position + rotation * point;
		/// <summary>
		/// Only direct children matching a plain name are searched. Unity's Find also takes paths
		/// such as a/b.
		/// </summary>
		public Transform Find(string name) => _children.Find(t => t.gameObject.name == name);
		public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();
		internal IEnumerable<Transform> Hierarchy() => _children.SelectMany(t => t.Hierarchy()).Prepend(this);
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool _awake;
		internal bool _started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine { owner = this, routine = routine };
			Engine._coroutines.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		public void StopCoroutine(Coroutine routine) => Engine._coroutines.Remove(routine);
	}

	public class ScriptableObject : Object
	{
	}

	public class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal float resumeTime;

		internal void Step()
		{
			if(!routine.MoveNext())
				Engine._coroutines.Remove(this);
			else if(routine.Current is WaitForSeconds wait)
				resumeTime = Time.time + wait._seconds;
		}
	}

	public class WaitForSeconds
	{
		internal float _seconds;

		public WaitForSeconds(float seconds)
		{
			_seconds = seconds;
		}
	}

	public class WaitForFixedUpdate
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		/// <summary>
		/// The type is ignored and nothing is added. Unity adds the required component along with
		/// the script.
		/// </summary>
		public RequireComponent(Type type)
		{
		}
	}

	public class CreateAssetMenu : Attribute
	{
		public string fileName;
		public string menuName;
	}

	public class HideInInspector : Attribute
	{
	}

	public class Material : Object
	{
		public Color32 color;
	}

	public class Sprite : Object
	{
	}

	public class Renderer : Component
	{
		public Material sharedMaterial;
	}

	public class AudioClip : Object
	{
		public float length;
	}

	// The sound device: one printed line per clip started.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public int timeSamples;

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => PlayClipAtPoint(clip, transform.position, volume * volumeScale);
		public void PlayScheduled(double time) => Console.WriteLine($"  sound {clip.name} {volume:0.00} in {time - AudioSettings.dspTime:0.00}s");
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) => Console.WriteLine($"  sound {clip.name} {volume:0.00}");
	}

	// The sound device's clock: it runs on through pauses and scene loads.
	public static class AudioSettings
	{
		public static double dspTime;
	}

	public class Camera : Behaviour
	{
		/// <summary>
		/// The screen is fixed at 960 by 540 here, where Unity uses the real window size.
		/// </summary>
		private const float SCREEN_WIDTH = 960f;
		private const float SCREEN_HEIGHT = 540f;

		public float fieldOfView = 60f;

		public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.gameObject.tag == "MainCamera");

		private float focus => SCREEN_HEIGHT * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3(SCREEN_WIDTH * 0.5f + focus * p.x / p.z, SCREEN_HEIGHT * 0.5f + focus * p.y / p.z, p.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 direction = new Vector3(position.x - SCREEN_WIDTH * 0.5f, position.y - SCREEN_HEIGHT * 0.5f, focus);
			return new Ray { origin = transform.position, direction = (transform.rotation * direction).normalized };
		}
	}

	public static class Time
	{
		public static float time;
		public static float deltaTime;
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1f;
	}

	// The host sets axes and presses buttons; pressed buttons are released at the end of the frame.
	public static class Input
	{
		public static Dictionary<string, float> axes = new Dictionary<string, float>();
		public static HashSet<string> buttonsDown = new HashSet<string>();

		public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);
		public static bool GetButtonDown(string buttonName) => buttonsDown.Contains(buttonName);
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine("  " + message);
		public static void LogWarning(object message) => Log(message);
	}

	public static class Application
	{
		public static event Action quitting;

		/// <summary>
		/// This only raises quitting and the process runs on, whereas a built Unity player closes.
		/// </summary>
		public static void Quit() => quitting?.Invoke();
	}
}
