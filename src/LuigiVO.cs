/*
 * Plays voice clips chosen by enum. The enum value indexes clips, so the array order must match
 * Shuffle, Win and Lose.
 */
using UnityEngine;

public class LuigiVO : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip[] clips;

    public AudioClips audioClips;

    public enum AudioClips
    {
        Shuffle = 0,
        Win = 1,
        Lose = 2,
    }

    public void PlayAudio(AudioClips audioClip)
    {
        audioSource.PlayOneShot(clips[(int)audioClip]);
    }
}
