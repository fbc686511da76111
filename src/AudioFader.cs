using System.Collections.Generic;
using UnityEngine;

public class AudioFader : MonoBehaviour
{
    public List<AudioSource> audioSources = new List<AudioSource>();

    public float fadeLength = 1f;

    public float volumeMultiplier = 1f;
    public float audioVolumeMultiplierStartValue = 1f;

    public float audioChangeStart = 0;

    /// <summary>
    /// The start value is taken relative to musicVolume; at a zero music volume nothing is heard,
    /// so the fade starts at its target.
    /// </summary>
    public void FadeTo(float volume)
    {
        this.volumeMultiplier = volume;
        audioVolumeMultiplierStartValue = GameSettings.instance.musicVolume > 0 ? audioSources[0].volume / GameSettings.instance.musicVolume : volume;
        audioChangeStart = Time.time;
    }

    private void Update()
    {
        // The Lerp parameter is clamped by Unity, so after fadeLength seconds the volume holds at
        // the target times the music volume.
        float volume = Mathf.Lerp(audioVolumeMultiplierStartValue, volumeMultiplier, (Time.time - audioChangeStart) / fadeLength) * GameSettings.instance.musicVolume;

        foreach (AudioSource audioSource in audioSources)
        {
            audioSource.volume = volume;
        }
    }
}
