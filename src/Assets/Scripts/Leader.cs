/*
 * Drives one player-controlled leader: it reads that player's input axes, accelerates the
 * rigidbody toward a camera-relative velocity, and drops a trail of dominoes as it moves. Trail
 * pieces go into a ring buffer capped at maxTrailCount. Every leader's pieces share one static
 * parent, so GameStateManager can wipe or destroy them together. Landing enables control, and
 * touching its own newest domino after that domino has toppled stuns the leader. StunnedState then
 * either restores the leader or marks it eliminated and tells GameStateManager. Update bobs the
 * child "Visual" and plays step sounds scaled by _movementAmplitude.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Rigidbody))]
public class Leader : MonoBehaviour
{
	/// <summary>
	/// Created by the first Leader to run Start and shared by all leaders.
	/// </summary>
	private static Transform _trailFolder;

	/// <summary>
	/// Ring buffer capacity; maxTrailCount must stay at or below this, or new slots would overwrite
	/// pieces still counted as live.
	/// </summary>
	private const int TRAIL_BUFFER_MAX = 32;

	public int playerID;

	public float movementSpeed;
	public float maxAcceleration;
	public int maxTrailCount;
	public float spacing = 1f;
	public bool rectifyControls = true;

	private Rigidbody _body;
	private Domino[] _trailBuffer;
	private Domino _trailFront;
	/// <summary>
	/// Slot of the oldest live domino; _trailCount live pieces follow it, wrapping at
	/// TRAIL_BUFFER_MAX.
	/// </summary>
	private int _trailEndIndex;
	private int _trailCount;
	private Vector3 _lastDropPosition;

	public enum PlayerState
	{
		playing,
		stunned,
		eliminated
	}
	private PlayerState _state = PlayerState.playing;

	[HideInInspector]
	public Material trailBackMaterial;
	[HideInInspector]
	public Material trailFrontMaterial;

	private Transform _visual;
	/// <summary>
	/// Smoothed stick magnitude from 0 to 1, shared by movement, stepping and the bob animation.
	/// </summary>
	private float _movementAmplitude;
	private string _horizontalAxis;
	private string _verticalAxis;
	private AudioSource _audio;

	public PlayerDetails details;

	public static void DestroyAllTrails()
	{
		if(_trailFolder == null)
			return;

		foreach(Transform child in _trailFolder.transform)
		{
			GameObject.Destroy(child.gameObject);
		}
	}

	public static void GetTrailBodies(List<Rigidbody> bodies)
	{
		foreach(Transform child in _trailFolder.transform)
		{
			bodies.Add(child.GetComponent<Rigidbody>());
		}
	}

	public bool isPlaying { get { return _state != PlayerState.eliminated; } }
	public Sprite GetNameImage()
	{
		return details.players[playerID % details.players.Length].victoryText;
	}

	private void Start()
	{
		if(_trailFolder == null)
			_trailFolder = new GameObject("[Trails]").transform;

		int id = playerID + 1;
		// For example, playerID 0 reads the "P1Horizontal" and "P1Vertical" axes.
		_horizontalAxis = "P" + id + "Horizontal";
		_verticalAxis = "P" + id + "Vertical";

		_visual = transform.Find("Visual");

		_body = GetComponent<Rigidbody>();
		_audio = GetComponent<AudioSource>();
		_trailBuffer = new Domino[TRAIL_BUFFER_MAX];
		_lastDropPosition = transform.position;

		Color32 color = details.players[playerID % details.players.Length].color;
		foreach(Renderer renderer in GetComponentsInChildren<Renderer>())
		{
			renderer.sharedMaterial = MaterialManager.GetMaterialWithColour(renderer.sharedMaterial, color);
		}
		trailFrontMaterial = MaterialManager.GetMaterialWithColour(details.dominoPrefab.face.sharedMaterial, color);
		trailBackMaterial = MaterialManager.GetMaterialWithColour(details.dominoPrefab.back.sharedMaterial, color);
	}

	/// <summary>
	/// For example, (1,0,1) has length 1.414, so it is scaled to unit length and 1 is returned,
	/// while (0.3,0,0.4) stays as is and 0.5 is returned.
	/// </summary>
	private float ClampStick(ref Vector3 input)
	{
		float length = input.magnitude;

		// Clamp to unit circle.
		if(length > 1f)
		{
			input = input / length;
			length = 1f;
		}

		return length;
	}

	private void FixedUpdate()
	{
		// There is no control before the first collision or while stunned or eliminated; halving
		// the amplitude each step lets the bob die out.
		if(_state != PlayerState.playing || !_hasLanded)
		{
			_movementAmplitude *= 0.5f;
			return;
		}

		Vector3 input;
		// Rectified input maps horizontal to the flattened camera right and vertical to the ground
		// direction that moves up on screen; otherwise the stick is just turned by the camera's
		// yaw.
		if(rectifyControls)
			input = Input.GetAxis(_horizontalAxis) * GetMovementRight() + Input.GetAxis(_verticalAxis) * GetMovementForward();
		else
			input = GetMovementSpace() * new Vector3(Input.GetAxis(_horizontalAxis), 0f, Input.GetAxis(_verticalAxis));
		
		float length = ClampStick(ref input);

		// Visual directions.
		if(length > 0f)
		{
			GameStateManager.instance.ReportActivity();
			transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(input), 0.2f);
		}
		else
		{
			transform.rotation = Quaternion.Lerp(transform.rotation, GetFlattenedRotation(transform.forward), 0.2f);
		}

		// Closes 10% of the gap to the current stick length each physics step.
		_movementAmplitude += (length - _movementAmplitude) * 0.1f;

		// Scale input with speed.
		input *= movementSpeed;

		AccelerateToward(input);

		Vector3 distanceVector = transform.position - _lastDropPosition;
		distanceVector.y = 0f;
		float distance = distanceVector.magnitude;

		// Dominoes are only placed once the leader is 0.5 units or more from the last drop, which
		// also keeps LookRotation away from a near-zero vector.
		if(distance < 0.5f)
			return;

		Quaternion spawnOrientation = Quaternion.LookRotation(distanceVector);

		// Spacing
		if(distance > spacing * 1.5f)
		{
			Vector3 spawnPosition = _lastDropPosition + distanceVector * spacing / distance;
			spawnPosition.y = 0f;
			SpawnTrailDomino(spawnPosition, spawnOrientation);
			_lastDropPosition = spawnPosition;
		}
	}

	public void ReportTopple(Domino toppler)
	{
	}

	private float _phase;

	private void Update()
	{
		float lastPhase = _phase;
		// The phase runs at 2 to 4 cycles per second with amplitude; a step counts when it crosses
		// pi and when it wraps past 2pi, giving two steps per cycle.
		_phase += Time.deltaTime * (2f + 2f * _movementAmplitude) * 2f * Mathf.PI;
		bool hasStepped = false;
		if(lastPhase < Mathf.PI && _phase >= Mathf.PI)
		{
			hasStepped = true;
		}
		else if(_phase > Mathf.PI * 2f)
		{
			hasStepped = true;
			_phase -= Mathf.PI * 2f;
		}

		float sPhase = Mathf.Cos(_phase);
		if(_movementAmplitude > 0.05f && hasStepped)
		{
			_audio.PlayOneShot(details.stepSounds.clips.Random(), _movementAmplitude * _movementAmplitude * 0.1f);
		}

		float sAmplitude = Mathf.Sqrt(_movementAmplitude);

		// Abs of the cosine makes the hop peak at both phase 0 and pi, up to 0.3 units.
		_visual.localPosition = _movementAmplitude * (Mathf.Abs(sPhase) * Vector3.up * 0.3f);
		_visual.localEulerAngles = new Vector3(
			0f,
			2f * sPhase * _movementAmplitude,
			5f * sPhase * sAmplitude
		);
	}

	private bool _hasLanded;

	private void OnCollisionEnter(Collision collision)
	{
		// The wipe disables leaders, so their collisions no longer land them or stun them.
		if(!enabled)
			return;

		if(!_hasLanded)
		{
			_hasLanded = true;
			_audio.PlayOneShot(details.stepSounds.clips.Random(), 0.1f);
		}

		Rigidbody otherBody = collision.rigidbody;
		// Only this leader's newest domino, and only once it has toppled, causes a stun.
		if(_trailFront != null && _trailFront.body == otherBody && _trailFront.hasToppled)
		{
			Stun();
			return;
		}
	}

	private float _stunTimer;
	private bool _hasPlayedDeath;

	private void Stun()
	{
		if(_state == PlayerState.eliminated)
			return;

		// Each further hit restarts the half-second timer, but the coroutine starts only on
		// entering the stunned state.
		_stunTimer = 0.5f;
		if(_state != PlayerState.stunned)
		{
			// Unfreezing rotation lets the body tip over.
			_body.constraints = RigidbodyConstraints.None;
			transform.Find("Pusher").gameObject.SetActive(false);
			StartCoroutine(StunnedState());
			_state = PlayerState.stunned;
		}
	}

	private IEnumerator StunnedState()
	{
		while(_stunTimer > 0f && transform.up.y > 0.7f)
		{
			yield return null;
			_stunTimer -= Time.deltaTime;
		}
		// After the loop, a tilt with up.y below 0.8 counts as fallen. For example, if the timer
		// runs out at 0.75, the leader is eliminated rather than recovered.
		if(transform.up.y < 0.8f)
		{
			// Fall face down into oblivion.
			_state = PlayerState.eliminated;
			GameStateManager.instance.ReportElimination(this);
			if(!_hasPlayedDeath)
			{
				_hasPlayedDeath = true;
				CameraShake.instance.Shake(1f);
				_audio.PlayOneShot(details.deathSounds.clips.Random(), 1f);
			}
		}
		else
		{
			// Get back on your feet.
			Debug.Log("Player " + (playerID + 1) + " recovered from stun!");

			_state = PlayerState.playing;
			_body.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
			_body.angularVelocity = Vector3.zero;
			transform.Find("Pusher").gameObject.SetActive(true);
		}
	}

	private void SpawnTrailDomino(Vector3 spawnPosition, Quaternion orientation)
	{
		// Each domino is lifted 0.3 units and launched upward at 5 units per second so it pops out
		// behind the leader.
		spawnPosition.y += 0.3f;
		Domino domino = GameObject.Instantiate(details.dominoPrefab, spawnPosition, orientation);
		domino.transform.parent = _trailFolder;
		// The next free slot follows the live run. For example, end 30 with count 5 gives slot 3.
		int newIndex = (_trailEndIndex + _trailCount) % TRAIL_BUFFER_MAX;
		_trailBuffer[newIndex] = domino;
		_trailCount++;

		_trailFront = domino;

		domino.index = newIndex;
		domino.leader = this;
		domino.body.velocity = Vector3.up * 5f;

		// The oldest pieces are dropped until the count is back within maxTrailCount.
		while(_trailCount > maxTrailCount)
		{
			DespawnTrailDomino();
		}
	}

	private void DespawnTrailDomino()
	{
		// A domino already destroyed, for example by DestroyAllTrails, compares equal to null and
		// is skipped, but its slot is still released.
		if(_trailBuffer[_trailEndIndex] != null)
		{
			GameObject.Destroy(_trailBuffer[_trailEndIndex].gameObject);
		}
		_trailEndIndex = (_trailEndIndex + 1) % TRAIL_BUFFER_MAX;
		_trailCount--;
	}

	private void AccelerateToward(Vector3 targetVelocity)
	{
		// The velocity change is limited to maxAcceleration × fixedDeltaTime per step. For
		// example, 50 × 0.02 allows 1 unit per second per step. The vertical part is ignored so
		// gravity is untouched.
		Vector3 deltaVelocity = targetVelocity - _body.velocity;
		deltaVelocity.y = 0f;
		float deltaVelocityMagnitude = deltaVelocity.magnitude;
		float maxDeltaVelocity = maxAcceleration * Time.fixedDeltaTime;
		if(deltaVelocityMagnitude > maxDeltaVelocity)
		{
			deltaVelocity *= maxDeltaVelocity / deltaVelocityMagnitude;
		}

		_body.AddForce(deltaVelocity, ForceMode.VelocityChange);
	}

	private Quaternion GetMovementSpace()
	{
		return GetFlattenedRotation(Camera.main.transform.forward);
	}

	private Vector3 GetMovementForward()
	{
		// Projects half the position to the screen, casts a ray through the pixel just above it,
		// and meets the horizontal plane at that point's height; the flattened offset is the
		// ground direction that reads as "up" on screen.
		Vector3 point = transform.position * 0.5f;
		Camera camera = Camera.main;
		Vector3 screenPoint = camera.WorldToScreenPoint(point);
		Ray ray = camera.ScreenPointToRay(screenPoint + Vector3.up);
		screenPoint = ray.origin + ray.direction * (point.y - ray.origin.y) / ray.direction.y;
		screenPoint -= point;
		screenPoint.y = 0;
		return screenPoint.normalized;
	}

	private Vector3 GetMovementRight()
	{
		Vector3 right = Camera.main.transform.right;
		right.y = 0f;
		return right.normalized;
	}

	private Quaternion GetFlattenedRotation(Vector3 forward)
	{
		// LookRotation points local z up with local y toward the flattened -forward; the 90° X
		// turn then maps forward onto that flattened direction and up onto world up, leaving a
		// yaw-only rotation.
		return Quaternion.LookRotation(Vector3.up, -forward) * Quaternion.AngleAxis(90, Vector3.right);
	}
}
