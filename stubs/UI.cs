// Stand-in for Unity's UI (UnityEngine.UI) and UnityEngine.Canvas: graphics registered with their canvas and
// their draw depth, the controls (Button, Toggle, Slider, Scrollbar, InputField, Dropdown with its pop-up
// list) answering the pointer events of the event system, and the base of the project's gaze raycaster.
// Nothing is drawn; a control's place is its RectTransform.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    // A disabled canvas hides its graphics and those of the canvases under it.
    public sealed class Canvas : Behaviour { }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        Canvas registeredCanvas;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;

        // The nearest canvas up the hierarchy.
        public Canvas canvas => GetComponentInParent<Canvas>();

        protected override void OnEnable()
        {
            registeredCanvas = canvas;
            GraphicRegistry.Register(registeredCanvas, this);
        }

        protected override void OnDisable()
        {
            GraphicRegistry.Unregister(registeredCanvas, this);
            registeredCanvas = null;
        }

        // Draw order under the root canvas: each canvas's shown graphics in hierarchy order, then those of
        // the canvases nested in it (drawn over it, as the dropdown list is). -1 when not shown.
        public int depth
        {
            get
            {
                Canvas root = canvas;
                if (!isActiveAndEnabled || root == null) return -1;
                for (Canvas c = root; c != null; c = c.transform.parent != null ? c.transform.parent.GetComponentInParent<Canvas>() : null)
                {
                    if (!c.enabled) return -1;
                    root = c;
                }
                int count = 0;
                return Order(root, this, ref count);
            }
        }

        static int Order(Canvas canvas, Graphic target, ref int count)
        {
            var nested = new List<Canvas>();
            int found = Walk(canvas.transform, canvas, target, nested, ref count);
            foreach (Canvas c in nested)
            {
                if (found < 0 && c.enabled) found = Order(c, target, ref count);
            }
            return found;
        }

        static int Walk(Transform t, Canvas canvas, Graphic target, List<Canvas> nested, ref int count)
        {
            if (!t.gameObject.activeSelf) return -1;
            Canvas own = t.GetComponent<Canvas>();
            if (own != null && own != canvas)
            {
                nested.Add(own);
                return -1;
            }
            Graphic graphic = t.GetComponent<Graphic>();
            if (graphic != null && graphic.enabled)
            {
                if (graphic == target) return count;
                count++;
            }
            for (int i = 0; i < t.childCount; i++)
            {
                int found = Walk(t.GetChild(i), canvas, target, nested, ref count);
                if (found >= 0) return found;
            }
            return -1;
        }

        // Whether the graphic takes rays at this screen point (the rectangle test is the raycaster's).
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => isActiveAndEnabled && m_RaycastTarget;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] bool m_FillCenter = true;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Type type { get => m_Type; set => m_Type = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool fillCenter { get => m_FillCenter; set => m_FillCenter = value; }
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    // Registers each enabled graphic with the canvas it was under when enabled.
    public class GraphicRegistry
    {
        static readonly Dictionary<Canvas, List<Graphic>> graphics = new Dictionary<Canvas, List<Graphic>>(ReferenceEqualityComparer.Instance);
        static readonly List<Graphic> none = new List<Graphic>();

        static GraphicRegistry()
        {
            Engine.resetters.Add(() => graphics.Clear());
        }

        internal static void Register(Canvas canvas, Graphic graphic)
        {
            if (canvas is null) return;
            if (!graphics.TryGetValue(canvas, out List<Graphic> list)) graphics[canvas] = list = new List<Graphic>();
            if (!list.Contains(graphic)) list.Add(graphic);
        }

        internal static void Unregister(Canvas canvas, Graphic graphic)
        {
            if (canvas is null || !graphics.TryGetValue(canvas, out List<Graphic> list)) return;
            list.Remove(graphic);
            if (list.Count == 0) graphics.Remove(canvas);
        }

        public static IList<Graphic> GetGraphicsForCanvas(Canvas canvas)
        {
            return canvas is object && graphics.TryGetValue(canvas, out List<Graphic> list) ? list : none;
        }
    }

    // Base of the project's GazeRaycaster: a canvas's raycaster and its settings.
    public abstract class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }

        [SerializeField] bool m_IgnoreReversedGraphics = true;
        [SerializeField] BlockingObjects m_BlockingObjects = BlockingObjects.None;
        [SerializeField] protected LayerMask m_BlockingMask = -1;

        /// <summary>
        /// The stub's GraphicRaycaster is abstract and has no raycast code of its own;
        /// ignoreReversedGraphics and blockingObjects are only stored. Unity's GraphicRaycaster is
        /// a concrete component that casts against its canvas's graphics itself.
        /// </summary>
        protected GraphicRaycaster() { }

        public bool ignoreReversedGraphics { get => m_IgnoreReversedGraphics; set => m_IgnoreReversedGraphics = value; }
        public BlockingObjects blockingObjects { get => m_BlockingObjects; set => m_BlockingObjects = value; }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;

        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }

        protected override void Awake()
        {
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }

        /// <summary>
        /// This returns only the serialized flag. Unity's Selectable also turns false when an
        /// enclosing CanvasGroup has interactable off.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        /// <summary>
        /// Any pointer button clicks here. Unity's Button returns early unless eventData.button is
        /// the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        // The check mark: shown only while the toggle is on.
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                ShowGraphic();
                onValueChanged.Invoke(value);
            }
        }

        protected override void OnEnable() => ShowGraphic();

        void ShowGraphic()
        {
            // The check mark is hidden by disabling its Graphic. Unity's Toggle keeps it enabled
            // and fades its alpha, so a disabled mark here also drops out of GraphicRegistry and
            // depth.
            if (graphic != null) graphic.enabled = m_IsOn;
        }

        /// <summary>
        /// As with Button, any pointer button flips the toggle here. Unity's Toggle reacts only to
        /// the left button, and this stub has no toggle group.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class Slider : Selectable, IPointerDownHandler, IDragHandler
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float minValue { get => m_MinValue; set { if (value == m_MinValue) return; m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { if (value == m_MaxValue) return; m_MaxValue = value; Set(m_Value); } }

        public virtual float value { get => m_Value; set => Set(value); }

        // Clamped; listeners hear of a change.
        void Set(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (v == m_Value) return;
            m_Value = v;
            m_OnValueChanged.Invoke(v);
        }

        public virtual void OnPointerDown(PointerEventData eventData) => UpdateDrag(eventData);
        public virtual void OnDrag(PointerEventData eventData) => UpdateDrag(eventData);

        // The value where the pointer's hit lies along the slider's rectangle, left (min) to right (max).
        void UpdateDrag(PointerEventData eventData)
        {
            RaycastResult hit = eventData.pointerCurrentRaycast;
            if (!IsActive() || !IsInteractable() || hit.gameObject == null) return;
            Rect r = ((RectTransform)transform).rect;
            // The value comes from the hit's world point, taken along the local x axis of the
            // slider's own rectangle. Unity's Slider maps the pointer's screen position through
            // its handle or fill area and honours direction and wholeNumbers. The stub has neither
            // of these, so a drag always runs left to right over the full rectangle.
            float x = transform.InverseTransformPoint(hit.worldPosition).x;
            value = Mathf.Lerp(m_MinValue, m_MaxValue, (x - r.x) / r.width);
        }
    }

    public class Scrollbar : Selectable
    {
        [SerializeField] float m_Value;

        /// <summary>
        /// The value is only clamped to 0 to 1. Unity's Scrollbar also raises onValueChanged when
        /// it changes; the stub has no such event.
        /// </summary>
        public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
    }

    // The field clicked last takes the keyboard's text (Input.inputString), a character at a time.
    public class InputField : Selectable, IPointerClickHandler
    {
        static InputField focused;

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                m_OnValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Focus stays on this field until another InputField is clicked. Unity's InputField
            // deactivates when it loses selection.
            if (IsActive() && IsInteractable()) focused = this;
        }

        void Update()
        {
            if (focused != this) return;
            // Each character of Input.inputString is appended as it comes, backspace and return
            // included. Unity's InputField treats these as editing keys instead, and each append
            // here raises onValueChanged once.
            foreach (char c in Input.inputString) text += c;
        }
    }

    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }

            public string text { get => m_Text; set => m_Text = value; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        // The list shown on a click is a copy of the template (an inactive child): its first Toggle is the item.
        [SerializeField] RectTransform m_Template;
        [SerializeField] Text m_CaptionText;
        [SerializeField] int m_Value;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public RectTransform template { get => m_Template; set => m_Template = value; }
        public Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_Template != null) m_Template.gameObject.SetActive(false);
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText != null) m_CaptionText.text = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)].text : "";
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options) m_Options.Add(new OptionData(option));
            RefreshShownValue();
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Show();

        // Shows the child "Dropdown List": the template's copy with its own canvas, a raycaster of the type of the
        // parent canvas's, and one item per option laid out downwards, the current one on.
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Template == null || transform.Find("Dropdown List") != null) return;
            GameObject list = Instantiate(m_Template.gameObject, transform);
            list.name = "Dropdown List";
            list.AddComponent<Canvas>();
            Canvas parentCanvas = GetComponentInParent<Canvas>();
            BaseRaycaster raycaster = parentCanvas != null ? parentCanvas.GetComponent<BaseRaycaster>() : null;
            if (raycaster != null) list.AddComponent(raycaster.GetType());
            list.SetActive(true);

            Toggle item = list.GetComponentInChildren<Toggle>();
            if (item == null) return;
            Transform itemTransform = item.transform;
            float height = ((RectTransform)itemTransform).sizeDelta.y;
            for (int i = 0; i < m_Options.Count; i++)
            {
                Toggle toggle = Instantiate(item, itemTransform.parent);
                toggle.name = "Item " + i + ": " + m_Options[i].text;
                toggle.transform.localPosition = itemTransform.localPosition + Vector3.down * (height * i);
                Text label = toggle.GetComponentInChildren<Text>();
                if (label != null) label.text = m_Options[i].text;
                toggle.isOn = i == m_Value;
                int index = i;
                toggle.onValueChanged.AddListener(on => { value = index; Hide(); });
            }
            item.gameObject.SetActive(false);
        }

        public void Hide()
        {
            Transform list = transform.Find("Dropdown List");
            // The list is destroyed at once. Unity's Dropdown fades it out and destroys it after a
            // short delay, and it also removes the blocker it places behind the list, which Show
            // here never creates.
            if (list != null) Destroy(list.gameObject);
        }
    }
}
