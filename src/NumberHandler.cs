using TMPro;
using UnityEngine;

/// <summary>
/// Shows a number. value is the number shown; Set counts it to a target one step at a time,
/// SetInstant shows a number at once and drops any count still running.
/// </summary>
public class NumberHandler : MonoBehaviour
{
    public int value;
    public TextMeshProUGUI text;
    public float timeBetweenSteps = 0.05f;

    private int target;
    private float lastStepTime;

    public void SetInstant(int value)
    {
        this.value = value;
        target = value;
        text.text = value.ToString();
    }

    /// <summary>
    /// The first step comes one step's time later.
    /// </summary>
    public void Set(int value)
    {
        target = value;
        lastStepTime = Time.time;
    }

    private void Update()
    {
        if (value != target && Time.time - lastStepTime >= timeBetweenSteps)
        {
            value += value < target ? 1 : -1;
            text.text = value.ToString();
            lastStepTime = Time.time;
        }
    }
}
