/*
 * Tags an audio source with a type that drives its volume.
 */
using UnityEngine;

public class AudioSourceType : MonoBehaviour
{
    public AudioSourceTypeEnum type;
}
