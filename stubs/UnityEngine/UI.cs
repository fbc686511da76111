// Stand-in for the Unity engine: UnityEngine.UI components. Fields and events only, no drawing;
// Button and Toggle take clicks through the pointer handler that Engine.Click calls.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        private Sprite overrideSpriteField;

        /// <summary>
        /// The sprite shown: the override when one is set, else sprite.
        /// </summary>
        public Sprite overrideSprite
        {
            get => overrideSpriteField != null ? overrideSpriteField : sprite;
            set => overrideSpriteField = value;
        }
    }

    public class RawImage : Graphic { }

    public class Button : MonoBehaviour, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();
        public bool interactable = true;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && isActiveAndEnabled) onClick.Invoke();
        }
    }

    public class Slider : MonoBehaviour
    {
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        [SerializeField] private float m_Value;

        /// <summary>
        /// Setting a different value fires onValueChanged.
        /// </summary>
        public float value
        {
            get => m_Value;
            set
            {
                if (m_Value == value) return;
                m_Value = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetValueWithoutNotify(float input) => m_Value = input;
    }

    public class Toggle : MonoBehaviour, IPointerClickHandler
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        public bool interactable = true;
        [SerializeField] private bool m_IsOn;

        /// <summary>
        /// Setting a different value fires onValueChanged.
        /// </summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value) => m_IsOn = value;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable && isActiveAndEnabled) isOn = !isOn;
        }
    }

    public class CanvasScaler : MonoBehaviour
    {
        public Vector2 referenceResolution = new Vector2(800, 600);
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public float spacing;
    }
}
