/*
 * Moves the camera's local position and rotation each frame along sine waves scaled by the square
 * of a trauma value in 0 to 1. Tremble and Shake raise the trauma, and Update lowers it linearly
 * back to zero. Awake stores the rest pose, so every offset is measured from where the camera
 * started.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraShake : MonoBehaviour
{
	public static CameraShake instance;

	private Vector3 _originalPosition;
	private Vector3 _originalRotation;
	public Transform zoomInto;
	private float _trauma;

	public float decaySpeed = 2f;
	public Vector3 translationMagnitude = new Vector3(0.01f, 0.01f, 0f);
	public Vector3 translationFrequency = new Vector3(10f, 11f, 13f);
	public Vector3 rotationMagnitude = new Vector3(0f, 0f, 0.1f);
	public Vector3 rotationFrequency = new Vector3(10f, 11f, 13f);

	public void Tremble(float intensity)
	{
		// Raises trauma to at least intensity without stacking: at trauma 0.3, Tremble(0.5) gives
		// 0.5, while Tremble(0.2) leaves it at 0.3.
		_trauma = Mathf.Clamp01(Mathf.Max(_trauma, intensity));
	}

	public void Shake(float intensity)
	{
		// Adds to the current trauma instead: 0.3 plus Shake(0.5) gives 0.8, capped at 1.
		_trauma = Mathf.Clamp01(_trauma + intensity);
	}

	private void Awake()
	{
		instance = this;
		_originalPosition = transform.localPosition;
		_originalRotation = transform.localEulerAngles;
	}

	private void Update()
	{
		// Shake feels more natural if it's disproportionate.
		float shake = _trauma * _trauma;

		Vector3 t = translationFrequency * Time.time * Mathf.PI * 2;
		Vector3 s = new Vector3(Mathf.Sin(t.x), Mathf.Sin(t.y), Mathf.Sin(t.z));
		transform.localPosition = _originalPosition + Vector3.Scale(s, translationMagnitude) * shake;

		Vector3 r = rotationFrequency * Time.time * Mathf.PI * 2;
		Vector3 q = new Vector3(Mathf.Sin(r.x), Mathf.Sin(r.y), Mathf.Sin(r.z));
		transform.localEulerAngles = _originalRotation + Vector3.Scale(q, rotationMagnitude) * shake;

		// At decaySpeed 2, full trauma fades out in half a second.
		_trauma = Mathf.Max(_trauma - decaySpeed * Time.deltaTime, 0f);
	}
}
