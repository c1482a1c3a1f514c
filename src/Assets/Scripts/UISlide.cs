/*
 * Moves a UI image between a shown and a hidden spot. Awake takes the placed position as shown and
 * jumps offset away (600 up by default). Animate shows the image for duration seconds, Drop sends
 * it back at once, and Update closes a tenth of the remaining gap each frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UISlide : MonoBehaviour
{
	public Image image;
	public Vector3 offset = new Vector3(0f, 600f, 0f);

	private Vector3 _shownPosition;
	private Vector3 _targetPosition;
	private Coroutine _animation;

	private void Awake()
	{
		_shownPosition = transform.localPosition;
		_targetPosition = _shownPosition + offset;
		transform.localPosition = _targetPosition;
	}

	public void Animate(float duration)
	{
		Drop();
		_animation = StartCoroutine(Show(duration));
	}

	public void Drop()
	{
		if(_animation != null)
		{
			StopCoroutine(_animation);
			_animation = null;
		}
		_targetPosition = _shownPosition + offset;
	}

	private IEnumerator Show(float duration)
	{
		_targetPosition = _shownPosition;
		yield return new WaitForSeconds(duration);
		_targetPosition = _shownPosition + offset;
		_animation = null;
	}

	private void Update()
	{
		transform.localPosition += (_targetPosition - transform.localPosition) * 0.1f;
	}
}
