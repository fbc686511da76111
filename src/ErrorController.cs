/*
 * Runs a screen whose back button fades to black and loads the Menu scene. Start wires the button
 * to play a sound and start the fade, with TransitionToMenu stored in afterFade. When FadeHandler
 * reports full black, it passes afterFade to UpdateState, so the scene loads while the screen is
 * covered.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ErrorController : MonoBehaviour
{
    [SerializeField]
    public ErrorControllerState state = ErrorControllerState.None;
    public MenuButton backButton;
    public AudioSource audioSource;
    public AudioClip backClip;

    public FadeHandler fadeHandler;
    public ErrorControllerState afterFade = ErrorControllerState.None;

    // Start is called before the first frame update
    void Start()
    {
        Screen.orientation = ScreenOrientation.AutoRotation;
        AudioVolumeController.UpdateVolumeOfAllAudioSourcesPresent();

        backButton.onPressed.AddListener(() =>
        {
            audioSource.PlayOneShot(backClip);
            FadeBlack(ErrorControllerState.TransitionToMenu);
        });

        fadeHandler.OnFadeAtMaxAlpha.AddListener(() =>
        {
            UpdateState(afterFade);
        });

        UpdateState(ErrorControllerState.None);
    }

    public void FadeBlack(ErrorControllerState state)
    {
        afterFade = state;
        fadeHandler.UpdateState(FadeHandlerState.FadeToBlack);
    }

    public void UpdateState(ErrorControllerState state)
    {
        this.state = state;

        if (state == ErrorControllerState.TransitionToMenu)
        {
            SceneManager.LoadScene("Menu");
        }
    }
}
