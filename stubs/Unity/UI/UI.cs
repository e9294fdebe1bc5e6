// Stand-in for UnityEngine.UI: selectables (Button, Toggle, Slider), graphics (Image, RawImage) and
// ScrollRect as state holders. Nothing is drawn; StandIn.Act delivers the pointer events.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// In this stub ColorBlock holds only the normal and selected colours, while Unity's also
    /// carries highlighted, pressed and disabled colours, a colour multiplier and a fade duration.
    /// </summary>
    [System.Serializable]
    public struct ColorBlock
    {
        [SerializeField] private Color m_NormalColor;
        [SerializeField] private Color m_SelectedColor;

        public Color normalColor
        {
            get => m_NormalColor;
            set => m_NormalColor = value;
        }

        public Color selectedColor
        {
            get => m_SelectedColor;
            set => m_SelectedColor = value;
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private ColorBlock m_Colors = new ColorBlock
        {
            normalColor = Color.white,
            selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f)
        };
        [SerializeField] private bool m_Interactable = true;

        public ColorBlock colors
        {
            get => m_Colors;
            set => m_Colors = value;
        }

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        /// <summary>Interactable, and no enabled CanvasGroup on it or above it forbids interaction.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
                return false;
            // Here every CanvasGroup up to the root counts. Unity stops climbing after a group
            // with ignoreParentGroups set, so groups above that one no longer block interaction
            // there.
            foreach (CanvasGroup group in GetComponentsInParent<CanvasGroup>())
            {
                if (group.enabled && !group.interactable)
                    return false;
            }
            return true;
        }

        // A selectable takes the press, as in Unity, so a press on it does not reach a parent's handlers.
        public virtual void OnPointerDown(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Both pointer handlers are empty in this stub. In Unity a left press and release set and
        /// clear the pressed state that drives the colour transition.
        /// </summary>
        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private readonly ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => m_OnClick;

        /// <summary>A left click on an active, interactable button raises onClick.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            if (!isActiveAndEnabled || !IsInteractable())
                return;
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        /// <summary>
        /// This stub has no ToggleGroup, so turning one toggle on never turns others off, unlike a
        /// grouped toggle in Unity.
        /// </summary>
        [SerializeField] private bool m_IsOn;
        private readonly ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged => m_OnValueChanged;

        /// <summary>Raises onValueChanged only when the state changes.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                m_OnValueChanged.Invoke(m_IsOn);
            }
        }

        /// <summary>A left click on an active, interactable toggle flips it.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            if (!isActiveAndEnabled || !IsInteractable())
                return;
            isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        private readonly SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged => m_OnValueChanged;

        /// <summary>Clamped to minValue..maxValue (rounded with wholeNumbers); onValueChanged only on a change.</summary>
        public float value
        {
            get => m_WholeNumbers ? System.MathF.Round(m_Value) : m_Value;
            set => Set(value);
        }

        // Changing a bound re-clamps the value, which raises onValueChanged if it moves.
        public float minValue
        {
            get => m_MinValue;
            set
            {
                if (m_MinValue == value)
                    return;
                m_MinValue = value;
                Set(m_Value);
            }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                if (m_MaxValue == value)
                    return;
                m_MaxValue = value;
                Set(m_Value);
            }
        }

        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set
            {
                if (m_WholeNumbers == value)
                    return;
                m_WholeNumbers = value;
                Set(m_Value);
            }
        }

        private void Set(float input)
        {
            float newValue = input < m_MinValue ? m_MinValue : input > m_MaxValue ? m_MaxValue : input;
            if (m_WholeNumbers)
                newValue = System.MathF.Round(newValue);
            if (m_Value == newValue)
                return;
            m_Value = newValue;
            m_OnValueChanged.Invoke(newValue);
        }
    }

    public class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = value < 0f ? 0f : value > 1f ? 1f : value;
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get => m_Texture;
            set => m_Texture = value;
        }

        public Rect uvRect
        {
            get => m_UVRect;
            set => m_UVRect = value;
        }
    }

    public class ScrollRect : UIBehaviour
    {
        /// <summary>0 is the bottom, 1 the top; only stored, since nothing is laid out.</summary>
        public float verticalNormalizedPosition { get; set; }
    }
}
