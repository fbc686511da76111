using TMPro;
using UnityEngine;

/// <summary>
/// Shows a number. value is the target; Set counts the shown number to it one step at a time,
/// SetInstant shows it at once.
/// </summary>
public class NumberHandler : MonoBehaviour
{
    public int value;
    public TextMeshProUGUI text;
    public float timeBetweenSteps = 0.05f;

    private int shown;
    private float lastStepTime;

    public void SetInstant(int value)
    {
        this.value = value;
        shown = value;
        text.text = value.ToString();
    }

    public void Set(int value)
    {
        this.value = value;
    }

    private void Update()
    {
        if (shown != value && Time.time - lastStepTime >= timeBetweenSteps)
        {
            shown += shown < value ? 1 : -1;
            text.text = shown.ToString();
            lastStepTime = Time.time;
        }
    }
}
