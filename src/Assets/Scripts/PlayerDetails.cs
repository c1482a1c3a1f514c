/*
 * Asset that holds each player's colour and victory sprite, the shared step and death sounds, and
 * the domino prefab.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PlayerDetails", menuName = "Player Details")]
public class PlayerDetails : ScriptableObject
{
	public PlayerSlot[] players;
	public SoundSet stepSounds;
	public SoundSet deathSounds;
	public Domino dominoPrefab;

	[System.Serializable]
	public struct PlayerSlot
	{
		public Color32 color;
		public Sprite victoryText;
	}
}
