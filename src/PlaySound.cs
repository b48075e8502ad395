/*
 * Holds the clip and play position that SoundManager uses when this marker is clicked.
 */
using UnityEngine;

public class PlaySound : MonoBehaviour
{

	public AudioClip sound;
	public Transform _soundTran;



}
