/*
 * Plays the first source once at start. When it stops, the second source starts, and startLoop
 * makes sure it is started exactly once.
 */
using UnityEngine;

public class PlayAfterFirst : MonoBehaviour
{
    private bool startLoop;

    public AudioSource startSource1;
    public AudioSource startSource2;

    void Start()
    {
        startSource1.Play();
        startLoop = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (startLoop)
        {
            if (!startSource1.isPlaying)
            {
                startLoop = false;
                startSource2.Play();
            }
        }
    }
}
