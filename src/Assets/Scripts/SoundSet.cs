/*
 * Asset of audio clips; PlayRandomAt plays the clip returned by clips.Random() at a world point.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewSoundSet", menuName = "Sound Set")]
public class SoundSet : ScriptableObject
{
	public AudioClip[] clips;

	public void PlayRandomAt(Vector3 position, float volume = 1f)
	{
		AudioSource.PlayClipAtPoint(clips.Random(), position, volume);
	}
}
