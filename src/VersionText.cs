/*
 * On Start, writes the application version with a leading v into this object's TextMeshPro text.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;

public class VersionText : MonoBehaviour
{
    private TextMeshProUGUI text;

    private void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
        text.text = "v" + Application.version;
    }
}
