// Stand-in for the Unity engine's TextMesh Pro package (namespace TMPro): text and input field,
// fields and events only, no drawing.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        public string text = "";
    }

    public class TMP_InputField : MonoBehaviour
    {
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public UnityEvent<string> onSubmit = new UnityEvent<string>();
        [SerializeField] private string m_Text = "";

        /// <summary>
        /// Setting a different text fires onValueChanged.
        /// </summary>
        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>
        /// Focuses the field: it becomes the current EventSystem's selection.
        /// </summary>
        public void ActivateInputField()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }
}
