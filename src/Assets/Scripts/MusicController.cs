/*
 * Plays layered music tracks together and moves each layer's volume toward a target set through
 * FadeLayer. Awake plays each layer's intro once and schedules every source's clip to start when
 * the first intro ends.
 */
using System.Collections;
using UnityEngine;

public class MusicController : MonoBehaviour
{
	public AudioSource[] layers;
	public AudioClip[] intros;
	private float[] _targetVolume;
	private float _fadeSpeed = 1f;
	public float masterVolume;

	private void Awake()
	{
		// Align all the tracks.
		float length = intros[0].length;
		_targetVolume = new float[layers.Length];
		_targetVolume[0] = 1f;
		for(int i = 0; i < layers.Length; i++)
		{
			layers[i].PlayOneShot(intros[i]);
			layers[i].PlayScheduled(AudioSettings.dspTime + length);
			layers[i].volume = _targetVolume[i] * masterVolume;
		}
	}

	public void FadeLayer(int layer, float targetVolume, float fadeSpeed = 1f)
	{
		_targetVolume[layer] = targetVolume;
		// One fade speed is shared by all layers, and the latest call sets it.
		_fadeSpeed = fadeSpeed;
	}

	private void Update()
	{
		// Musical gradients move at a constant rate.

		for(int i = 0; i < layers.Length; i++)
		{
			// Volume rises by at most 0.02 × speed per frame and falls by at most 0.005 × speed.
			// At speed 1, going from 0 to 1 takes 50 frames up and 200 frames down.
			layers[i].volume += Mathf.Clamp(_targetVolume[i] * masterVolume - layers[i].volume, -0.005f * _fadeSpeed, 0.02f * _fadeSpeed);
		}
	}

	private IEnumerator FixupSynch()
	{
		while(true)
		{
			yield return new WaitForSeconds(60f);
			for(int i = 1; i < layers.Length; i++)
			{
				layers[i].timeSamples = layers[0].timeSamples;
			}
		}
	}
}
