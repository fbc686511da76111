/*
 * Switches a button's sprite between draw and hold and forwards its clicks to the public onClick
 * event, so listeners subscribe here rather than to the Button.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DrawHoldButton : MonoBehaviour
{
    public Button button;
    public DrawHoldButtonState state;
    public Image image;
    public Sprite holdButton;
    public Sprite drawButton;

    public UnityEvent onClick = new UnityEvent();

    // Start is called before the first frame update
    void Start()
    {
        UpdateState(DrawHoldButtonState.Hold);

        button.onClick.AddListener(() =>
        {
            onClick.Invoke();
        });
    }

    public void UpdateState(DrawHoldButtonState state)
    {
        this.state = state;
        // The Hold state shows the draw sprite; any other state shows the hold sprite.
        image.sprite = state == DrawHoldButtonState.Hold ? drawButton : holdButton;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
