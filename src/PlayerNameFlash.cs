/*
 * Flashes a player's name plate. SetFlashing shows or hides the highlight image. While flashing,
 * Update swaps the image and the text between their two serialized colors every half second. While
 * not flashing, it sets the text back to white each frame.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;

public class PlayerNameFlash : MonoBehaviour
{
    private float timer;
    private bool type = false;
    private bool flashing = false;

    [SerializeField] private Image flashImage;
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private Color textColor1, textColor2;
    [SerializeField] private Color flashColor1, flashColor2;

    public void SetFlashing(bool flash)
    {
        flashing = flash;
        flashImage.gameObject.SetActive(flashing);
    }

    private void Update()
    {
        if (!flashing)
        {
            nameText.color = new Color(1f, 1f, 1f, 1f);
            return;
        }

        // SetFlashing does not clear the timer, so the first swap after flashing turns on can come
        // early.
        timer += Time.deltaTime;
        if (timer >= 0.5f)
        {
            timer = 0f;
            UpdateTexture();
        }
    }

    private void UpdateTexture()
    {
        type = !type;
        flashImage.color = type ? flashColor1 : flashColor2;
        nameText.color = type ? textColor1 : textColor2;
    }
}
