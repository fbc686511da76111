/*
 * Copies the inspector shake settings to the camera Animator each frame, the amplitude as a float
 * parameter and the speed as playback speed.
 */
using UnityEngine;

public class DorriraCameraShake : MonoBehaviour
{
    private Animator cameraAnimator;

    void Start()
    {
        cameraAnimator = GetComponent<Animator>();
    }

    void Update()
    {
        cameraAnimator.SetFloat("Amplitude", shakeAmplitude);
        cameraAnimator.speed = shakeSpeed;
    }


    [Header("Shake Controls")]
    [Range(0, 1)]
    public float shakeAmplitude = 0.5f;
    [Range(1, 20)]
    public float shakeSpeed = 5f;
}
