/*
 * Fades a full-screen white or black overlay in, holds it, then fades it out. UpdateState records
 * the state and its start time, and Update derives alpha from the elapsed time. Update advances
 * through FadeTo, Wait, FadeFrom and Done in that order. OnFadeAtMaxAlpha fires once, at the end
 * of the wait while the overlay is opaque, so listeners can swap content unseen.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeHandler : MonoBehaviour
{
    public Image white;
    public Image black;
    public FadeHandlerState state;
    private float stateStartTime = 0;
    public float fadeTime = 0.5f;
    public float waitTime = 0.4f;

    public UnityEngine.Events.UnityEvent OnFadeAtMaxAlpha = new UnityEngine.Events.UnityEvent();

    // Start is called before the first frame update
    void Start()
    {

    }

    public void UpdateState(FadeHandlerState state)
    {
        this.state = state;
        stateStartTime = Time.time;
    }

    // Update is called once per frame
    void Update()
    {
        // With fadeTime 0.5, 0.2 s into a fade gives 0.4. The defaults make a whole cycle 0.5 +
        // 0.4 + 0.5 = 1.4 s.
        float percent = (Time.time - stateStartTime) / (fadeTime);

        // Any state not handled below leaves alpha at 0.
        float alpha = 0;
        if (state == FadeHandlerState.Done)
        {
            alpha = 0;
        } else if (state == FadeHandlerState.FadeToWhite || state == FadeHandlerState.FadeToBlack)
        {
            alpha = percent;

            if (percent >= 1)
            {
                UpdateState((state == FadeHandlerState.FadeToWhite) ? FadeHandlerState.WaitWhite : FadeHandlerState.WaitBlack);
            }
        } else if (state == FadeHandlerState.WaitWhite || state == FadeHandlerState.WaitBlack)
        {
            alpha = 1;

            if (Time.time - stateStartTime >= waitTime)
            {
                OnFadeAtMaxAlpha.Invoke();
                UpdateState((state == FadeHandlerState.WaitWhite) ? FadeHandlerState.FadeFromWhite : FadeHandlerState.FadeFromBlack);
            }
        }
        else if (state == FadeHandlerState.FadeFromWhite || state == FadeHandlerState.FadeFromBlack)
        {
            alpha = 1 - percent;

            if (percent >= 1)
            {
                UpdateState(FadeHandlerState.Done);
            }
        }

        // Only one overlay is ever visible; Done leaves both fully clear.
        bool showWhite = state == FadeHandlerState.FadeToWhite || state == FadeHandlerState.FadeFromWhite || state == FadeHandlerState.WaitWhite;

        white.color = new Color(1, 1, 1, showWhite ? alpha : 0);
        black.color = new Color(0, 0, 0, showWhite ? 0 : alpha);
    }
}
