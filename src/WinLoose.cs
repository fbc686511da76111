/*
 * Plays the end-of-round reaction and shows the matching banner. ShowWin checks a win first, then
 * a draw, then a freeze sequence that runs only when the -freeze argument is present, and
 * otherwise plays a plain loss. Sound clips are added to GameManager's queue rather than played
 * here.
 */
using UnityEngine;
using UnityEngine.UI;

public class WinLoose : MonoBehaviour
{
    [Header("Images")]
    public GameObject win;
    public GameObject loose;
    public GameObject draw;

    [Header("SFX")]
    public AudioClip winClip;
    public AudioClip loseClip;
    public AudioClip drawClip;

    [Header("Luigi")]
    public Animator Luigi;
    public AudioClip drawVOClip;

    [Header("No")]
    public Animation freezeAnim;
    public AudioClip freezeClip;
    public DorriraCameraShake camShake;

    public void ShowWin(bool won, bool isDraw)
    {
        if (won)
        {
            GameManager.soundsToPlay.Add(winClip);
            Luigi.SetBool("Clap", true);

            StartCoroutine(Utils.DelayBy(2f, () => { Luigi.SetBool("Clap", false); }));
        }
        else if (isDraw)
        {
            GameManager.soundsToPlay.Add(drawClip);
            GameManager.soundsToPlay.Add(drawVOClip);
        }
        else if (DefaultNamespace.CommandLineArguments.Has("-freeze"))
        {
            if (DSModeHandler.ds)
            {
                camShake.enabled = true;
                foreach (Animator anim in DSModeHandler.instance.animators)
                {
                    anim.enabled = true;
                }
            }

            // The integer upper bound is exclusive, so FreezeNum is 1 to 9.
            Luigi.SetInteger("FreezeNum", UnityEngine.Random.Range(1, 10));
            Luigi.SetTrigger("Freeze");
            freezeAnim.Play();
            GameManager.MoveCamUp();
            GameManager.PauseAudio();
            GameManager.soundsToPlay.Add(freezeClip);
            // After 2 s, this turns shaking and the animators back off in DS mode, moves the
            // camera down and resumes audio. It then leaves the shake amplitude at 0.15.
            StartCoroutine(Utils.DelayBy(2f, () => {
                if (DSModeHandler.ds)
                {
                    camShake.enabled = false;
                    foreach (Animator anim in DSModeHandler.instance.animators)
                    {
                        anim.enabled = false;
                    }
                }
                GameManager.MoveCamDown();
                GameManager.UnpauseAudio();
                camShake.shakeAmplitude = 0.15f;
            }));
        }
        else
        {
            Luigi.SetTrigger("Lose");
            GameManager.soundsToPlay.Add(loseClip);
        }

        // Exactly one banner ends up active. won overrides isDraw, and the freeze branch shows the
        // lose banner just as a normal loss does.
        win.SetActive(won);
        loose.SetActive(!won && !isDraw);
        draw.SetActive(!won & isDraw);
    }

    public void Reset()
    {
        loose.SetActive(false);
        win.SetActive(false);
        draw.SetActive(false);
    }
}
