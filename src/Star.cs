using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Star : MonoBehaviour
{
    private int flashCounter = 0;
    private float lastFlash = -10f;
    private float timeBetweenFlashs = 0.4f;
    public UnityEvent OnBlinkDone = new UnityEvent();
    private Image img;
    public StarState currentState;
    public float yStart;

    private void Awake()
    {
        img = GetComponent<Image>();
        // The Hidden state moves the star back to this y.
        yStart = transform.localPosition.y;
    }

    public void UpdateState(StarState state)
    {
        currentState = state;
        switch (state)
        {
            case StarState.Hidden:
                img.enabled = false;
                transform.localPosition = new Vector3(transform.localPosition.x, yStart, transform.localPosition.z);
                break;
            case StarState.Visible:
                img.enabled = true;
                break;
            // Starts visible and toggles every 0.4 s. The sixth toggle ends the blink, about 2.4 s
            // in total.
            case StarState.BlinkThreeTimesThenVisible:
                lastFlash = Time.time;
                flashCounter = 0;
                img.enabled = true;
                break;
        }
    }

    private void Update()
    {
        if (this.currentState == StarState.BlinkThreeTimesThenVisible)
        {
            if (Time.time - lastFlash >= timeBetweenFlashs)
            {            
                img.enabled = !img.enabled;
                lastFlash = Time.time;
                flashCounter++;

                // Six toggles give three hidden phases. The state becomes Visible before the
                // event fires, so listeners already see Visible.
                if (flashCounter > 5)
                {
                    UpdateState(StarState.Visible);
                    OnBlinkDone.Invoke();
                }
            }
        }
    }
}
