/*
 * Eases the camera toward a point offset from zoomTarget and turns it to face the target. When
 * zoomTarget is null, it eases back to its starting pose. It also pulls the depth-of-field focal
 * length toward the distance to the point it looks at.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class VictorZoom : MonoBehaviour 
{
	public Transform zoomTarget;

	private Vector3 _originalPosition;
	private Vector3 _targetPosition;
	private DepthOfField _dof;
	private Quaternion _originalOrientation;

	private void Start()
	{
		_originalPosition = transform.position;
		_originalOrientation = transform.rotation;

		_targetPosition = _originalPosition;
		_dof = GetComponentInChildren<DepthOfField>();
	}

	private void Update()
	{
		Vector3 lookAt = Vector3.zero;
		if(zoomTarget == null)
		{
			_targetPosition += (_originalPosition - _targetPosition) * 0.05f;
		}
		else
		{
			// The offset is the start position scaled per axis, so the camera keeps a reduced copy
			// of its original placement relative to the target.
			Vector3 adjust = Vector3.Scale(_originalPosition, new Vector3(0.5f, 0.3f, 0.7f));
			Vector3 target = zoomTarget.position + adjust;
			_targetPosition += (target - _targetPosition) * 0.05f;

			lookAt = zoomTarget.position;
		}

		lookAt -= transform.position;
		transform.rotation = Quaternion.Lerp(
			transform.rotation,
			(zoomTarget == null) ? _originalOrientation : Quaternion.LookRotation(lookAt),
			0.05f);

		// Smoothing happens in two steps: the goal point moves 5% per frame, then the camera
		// closes 10% of the remaining gap, so the speed depends on frame rate.
		transform.position += (_targetPosition - transform.position) * 0.1f;
		// With no target, lookAt is minus the camera position, so the focal length drifts toward
		// the camera's distance from the origin.
		_dof.focalLength += (lookAt.magnitude - _dof.focalLength) * 0.1f;
	}
}
