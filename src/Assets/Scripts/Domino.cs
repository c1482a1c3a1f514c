/*
 * Makes a physics domino that plays a sound on collisions. On its first qualifying hit it pushes
 * itself over in a coroutine until it tilts more than 60 degrees from upright, then reports to its
 * leader. Setting leader also applies that leader's trail materials to the face and back
 * renderers.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Domino : MonoBehaviour
{
	[System.NonSerialized]
	public Rigidbody body;
	[System.NonSerialized]
	public int index;
	public SoundSet sounds;

	private Leader _leader;

	public Leader leader
	{
		set
		{
			_leader = value;
			face.sharedMaterial = _leader.trailFrontMaterial;
			back.sharedMaterial = _leader.trailBackMaterial;
		}
		get
		{
			return _leader;
		}
	}

	public Renderer face;
	public Renderer back;
	public bool hasToppled { get { return _hasToppled; } }

	private bool _hasToppled;
	private float _spawnTime;

	private void Awake()
	{
		body = GetComponent<Rigidbody>();
		_spawnTime = Time.time;
	}

	private void OnCollisionEnter(Collision collision)
	{
		Domino otherDomino = (collision.rigidbody == null) ? null : collision.rigidbody.GetComponent<Domino>();
		// Comparing instance IDs lets only one domino of a colliding pair play the sound, at
		// volume 5, against volume 1 for a hit on a non-domino.
		if(otherDomino == null || otherDomino.gameObject.GetInstanceID() > gameObject.GetInstanceID())
			sounds.PlayRandomAt(collision.contacts[0].point, (otherDomino == null) ? 1f : 5f);

		if(_hasToppled)
			return;
		if(collision.rigidbody == null)
			return;
		// For its first second after spawning, a domino is not toppled by touching a body that
		// carries a Leader.
		if(Time.time - _spawnTime <= 1f && collision.rigidbody.GetComponent<Leader>() != null)
			return;

		StartCoroutine(Topple());
	}

	private IEnumerator Topple()
	{
		// Topple.
		_hasToppled = true;
		while(transform.up.y > 0.5f)
		{
			// Flipping forward keeps the push from pointing upward. Applying it two units up the
			// local axis gives it leverage.
			Vector3 push = ((transform.forward.y > 0f) ? -1f : 1f) * transform.forward;
			push.y -= 4f;
			body.AddForceAtPosition(push * 2f, transform.TransformPoint(Vector3.up * 2f));
			yield return new WaitForFixedUpdate();
		}

		leader.ReportTopple(this);
	}

	private IEnumerator FadeOut(float duration)
	{
		float increment = 1f / duration;
		float t = 0f;
		while(t < 1f)
		{
			yield return null;
			t += Time.deltaTime * increment;
		}
	}
}
