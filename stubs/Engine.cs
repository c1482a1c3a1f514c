// Stand-in for the Unity engine's running part (not Unity's code): the frame loop, messages, coroutines and a plain physics.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		/// <summary>
		/// Unity numbers FreezeRotationX 16 and FreezeRotationZ 64, and uses 2 for FreezePositionX.
		/// Here they are 1 and 2, so only code that uses the member names behaves as it would in
		/// Unity.
		/// </summary>
		FreezeRotationX = 1,
		FreezeRotationZ = 2
	}

	public enum ForceMode
	{
		/// <summary>
		/// Only two modes exist here, while Unity also has Acceleration and Impulse.
		/// </summary>
		Force,
		VelocityChange
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public RigidbodyConstraints constraints;
		internal bool _grounded;

		private static Vector3 Change(Vector3 force, ForceMode mode) => (mode == ForceMode.Force) ? force * Time.fixedDeltaTime : force;

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => velocity += Change(force, mode);

		// A unit mass, turned about its position so that the pushed point moves no faster than the push.
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			Vector3 arm = position - transform.position;
			float lever = Mathf.Max(arm.magnitude, 1f);
			angularVelocity += Vector3.Cross(arm, Change(force, mode)) / (lever * lever);
		}

		internal Vector3 VelocityAt(Vector3 point) => velocity + Vector3.Cross(angularVelocity, point - transform.position);
	}

	// A sphere round a centre in the object's space.
	public class Collider : Component
	{
		public bool enabled = true;
		public Vector3 center;
		public float radius = 0.5f;
	}

	public struct ContactPoint
	{
		public Vector3 point;
	}

	public class Collision
	{
		public Rigidbody rigidbody;
		public ContactPoint[] contacts;
	}

	public static class Engine
	{
		private const float GRAVITY = 9.81f;
		private const float FRICTION = 5f;

		internal static List<GameObject> _objects = new List<GameObject>();
		internal static List<Object> _doomed = new List<Object>();
		internal static List<Coroutine> _coroutines = new List<Coroutine>();
		private static HashSet<(Rigidbody, Rigidbody)> _touching = new HashSet<(Rigidbody, Rigidbody)>();
		private static double _clock;

		// Drops the whole scene and starts time over.
		public static void Clear()
		{
			_objects.Where(o => o.transform.parent == null).ToList().ForEach(o => Kill(o.transform));
			_coroutines.Clear();
			_touching.Clear();
			_clock = Time.time = 0f;
			Time.timeScale = 1f;
		}

		public static void Frame()
		{
			Time.deltaTime = Time.fixedDeltaTime * Time.timeScale;
			Time.time = (float)(_clock += Time.deltaTime);
			AudioSettings.dspTime += Time.fixedDeltaTime;
			_objects.Where(o => o.transform.parent == null).ToList().ForEach(Wake);
			foreach(MonoBehaviour behaviour in Behaviours().Where(b => !b._started && b.enabled))
			{
				behaviour._started = true;
				Send(behaviour, "Start");
			}
			if(Time.timeScale > 0f)
			{
				// FixedUpdate and the physics step run exactly once per frame here, and a frame
				// lasts one fixed step. Unity runs them zero or more times per frame to keep up
				// with real time.
				Send("FixedUpdate");
				Step();
				Resume(c => c.routine.Current is WaitForFixedUpdate);
			}
			Send("Update");
			// A coroutine that yields anything other than null, WaitForSeconds or
			// WaitForFixedUpdate (a nested coroutine, say) is never resumed here, while Unity
			// waits for it.
			Resume(c => c.routine.Current == null || (c.routine.Current is WaitForSeconds && Time.time >= c.resumeTime - 1e-4f));
			Send("LateUpdate");
			// Object.Destroy on a component queues it, but nothing here removes it. Unity would
			// destroy that component alone.
			_doomed.OfType<GameObject>().ToList().ForEach(o => Kill(o.transform));
			_doomed.Clear();
			Input.buttonsDown.Clear();
		}

		private static IEnumerable<MonoBehaviour> Behaviours() => Object.FindObjectsOfType<MonoBehaviour>();

		private static void Send(string message)
		{
			foreach(MonoBehaviour behaviour in Behaviours().Where(b => b._started && b.enabled))
				Send(behaviour, message);
		}

		private static void Send(MonoBehaviour behaviour, string message, params object[] args)
		{
			behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
		}

		private static void Resume(Func<Coroutine, bool> ready)
		{
			foreach(Coroutine coroutine in _coroutines.Where(ready).ToList())
			{
				if(_coroutines.Contains(coroutine))
					coroutine.Step();
			}
		}

		// Awake for the components that have become active; coroutines of inactive objects end.
		internal static void Wake(GameObject root)
		{
			foreach(Transform t in root.transform.Hierarchy())
			{
				foreach(MonoBehaviour behaviour in t.gameObject._components.OfType<MonoBehaviour>().Where(b => !b._awake && t.gameObject.activeInHierarchy))
				{
					behaviour._awake = true;
					Send(behaviour, "Awake");
				}
			}
			_coroutines.RemoveAll(c => c.owner._destroyed || !c.owner.gameObject.activeInHierarchy);
		}

		private static void Kill(Transform t)
		{
			foreach(Transform child in t._children.ToList())
				Kill(child);
			t.parent?._children.Remove(t);
			// Killed behaviours get no OnDisable or OnDestroy message, unlike Unity, which sends
			// both.
			t.gameObject._destroyed = true;
			t.gameObject._components.ForEach(c => c._destroyed = true);
			_objects.Remove(t.gameObject);
			_coroutines.RemoveAll(c => c.owner._destroyed);
		}

		// A copy of the object with its children and components; references inside it point to the copies.
		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			GameObject root = (original as GameObject) ?? (original as Component)?.gameObject;
			if(root == null)
				return original.Copy();

			Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
			foreach(Transform t in root.transform.Hierarchy())
			{
				copies[t.gameObject] = t.gameObject.Copy();
				t.gameObject._components.ForEach(c => copies[c] = c.Copy());
			}
			foreach(Object copy in copies.Values)
			{
				for(Type type = copy.GetType(); type != null; type = type.BaseType)
				{
					foreach(FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if(field.GetValue(copy) is Object value && copies.TryGetValue(value, out Object mapped))
							field.SetValue(copy, mapped);
					}
				}
				if(copy is GameObject gameObject)
				{
					gameObject._components = gameObject._components.Select(c => (Component)copies[c]).ToList();
					_objects.Add(gameObject);
				}
				else if(copy is Transform transform)
				{
					transform._children = transform._children.Select(c => (Transform)copies[c]).ToList();
				}
			}

			Transform rootCopy = ((GameObject)copies[root]).transform;
			rootCopy.parent = null;
			rootCopy.position = position ?? root.transform.position;
			rootCopy.rotation = rotation ?? root.transform.rotation;
			Wake(rootCopy.gameObject);
			return copies[original];
		}

		private static void Step()
		{
			float dt = Time.fixedDeltaTime;
			Rigidbody[] bodies = Object.FindObjectsOfType<Rigidbody>();
			Collider[] colliders = bodies.Select(b => b.GetComponent<Collider>()).ToArray();
			foreach(Rigidbody body in bodies)
			{
				Transform t = body.transform;
				body.velocity += Vector3.down * GRAVITY * dt;
				bool free = (body.constraints & (RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ)) == 0;
				if(free && body._grounded && t.up.y < 0.998f && t.up.y > 0.1f)
					body.angularVelocity += Vector3.Cross(Vector3.up, t.up).normalized * GRAVITY * dt;
				if((body.constraints & RigidbodyConstraints.FreezeRotationX) != 0)
					body.angularVelocity.x = 0f;
				if((body.constraints & RigidbodyConstraints.FreezeRotationZ) != 0)
					body.angularVelocity.z = 0f;

				t.position += body.velocity * dt;
				float angle = body.angularVelocity.magnitude * dt * Mathf.Rad2Deg;
				if(angle > 0f)
					t.rotation = Quaternion.AngleAxis(angle, body.angularVelocity) * t.rotation;

				if(t.position.y > 0f)
				{
					body._grounded = false;
					continue;
				}
				t.position = new Vector3(t.position.x, 0f, t.position.z);
				body.velocity.y = Mathf.Max(body.velocity.y, 0f);
				Vector3 slide = new Vector3(body.velocity.x, 0f, body.velocity.z);
				body.velocity -= slide.normalized * Mathf.Min(slide.magnitude, FRICTION * dt);
				if(t.up.y <= 0.1f)
					body.angularVelocity = Vector3.zero;
				if(!body._grounded)
				{
					body._grounded = true;
					Collide(body, null, t.position);
				}
			}

			HashSet<(Rigidbody, Rigidbody)> touching = new HashSet<(Rigidbody, Rigidbody)>();
			for(int i = 0; i < bodies.Length; i++)
			{
				for(int j = i + 1; j < bodies.Length; j++)
				{
					Collider a = colliders[i];
					Collider b = colliders[j];
					if(a == null || b == null || !a.enabled || !b.enabled)
						continue;
					Vector3 centreA = a.transform.TransformPoint(a.center);
					Vector3 centreB = b.transform.TransformPoint(b.center);
					if((centreB - centreA).magnitude >= a.radius + b.radius)
						continue;
					touching.Add((bodies[i], bodies[j]));
					if(!_touching.Contains((bodies[i], bodies[j])))
						Collide(bodies[i], bodies[j], centreA + (centreB - centreA) * a.radius / (a.radius + b.radius));
				}
			}
			_touching = touching;
		}

		// Both bodies hear of the collision, then each is pushed at the contact by half the other's velocity there less its own.
		private static void Collide(Rigidbody a, Rigidbody b, Vector3 point)
		{
			Hit(a, b, point);
			if(b == null)
				return;
			Hit(b, a, point);
			Vector3 push = (b.VelocityAt(point) - a.VelocityAt(point)) * 0.5f;
			a.AddForceAtPosition(push, point, ForceMode.VelocityChange);
			b.AddForceAtPosition(-push, point, ForceMode.VelocityChange);
		}

		private static void Hit(Rigidbody body, Rigidbody other, Vector3 point)
		{
			Collision collision = new Collision { rigidbody = other, contacts = new[] { new ContactPoint { point = point } } };
			foreach(MonoBehaviour behaviour in body.gameObject._components.OfType<MonoBehaviour>().ToList())
				Send(behaviour, "OnCollisionEnter", collision);
		}
	}
}
