/*
 * Applies the stored music and sfx volume settings to the audio sources found in the scene, based
 * on the type each one is tagged with.
 */
using UnityEngine;

public class AudioVolumeController : MonoBehaviour
{
    /// <summary>
    /// Runs once when this component loads, so sources already in the scene start at the saved
    /// volumes.
    /// </summary>
    private void Awake()
    {
        UpdateVolumeOfAllAudioSourcesPresent();
    }

    public static void UpdateVolumeOfAllAudioSourcesPresent()
    {
        // Passing true also returns sources on inactive objects, so sources that are switched on
        // later already carry the current volume.
        AudioSource[] audioSources = FindObjectsOfType<AudioSource>(true);

        foreach (AudioSource audioSource in audioSources)
        {
            AudioSourceType audioSourceType = audioSource.GetComponent<AudioSourceType>();

            // Unity's null check on GetComponent covers both a missing component and a destroyed
            // one.
            if (audioSourceType != null)
            {
                // A type other than Music or SFX leaves the volume untouched; sources without an
                // AudioSourceType get the sfx volume.
                switch (audioSourceType.type)
                {
                    case AudioSourceTypeEnum.Music:
                        audioSource.volume = GameSettings.instance.musicVolume;
                        break;

                    case AudioSourceTypeEnum.SFX:
                        audioSource.volume = GameSettings.instance.sfxVolume;
                        break;
                }
            }
            else
            {
                audioSource.volume = GameSettings.instance.sfxVolume;
            }
        }
    }
}
