// Stand-in for Unity's UI and event system, and for DepthOfField from Unity's Standard Assets (not their code).
using System;
using UnityEngine;

namespace UnityEngine.UI
{
	public class Image : Behaviour
	{
		public Sprite sprite;
	}

	public class Button : Behaviour
	{
		public Action onClick;

		public void Select() => EventSystems.EventSystem.current.currentSelectedGameObject = gameObject;
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current;
		public GameObject currentSelectedGameObject;

		private void Awake()
		{
			current = this;
		}
	}
}

namespace UnityStandardAssets.ImageEffects
{
	public class DepthOfField : MonoBehaviour
	{
		public float focalLength = 10f;
	}
}
