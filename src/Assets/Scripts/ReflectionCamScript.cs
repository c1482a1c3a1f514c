/*
 * Mirrors the main camera in the y = 0 plane by negating its y position and its x and z Euler
 * angles, in LateUpdate after the main camera has moved.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ReflectionCamScript : MonoBehaviour
{
	private Camera _camera;
	private Camera _main;

	private void Start()
	{
		_main = Camera.main;
		_camera = GetComponent<Camera>();
		_camera.fieldOfView = _main.fieldOfView;
	}

	private void LateUpdate()
	{
		Transform t = _main.transform;
		transform.position = Vector3.Scale(t.position, new Vector3(1f, -1f, 1f));
		transform.eulerAngles = Vector3.Scale(t.eulerAngles, new Vector3(-1f, 1f, -1f));
	}
}
