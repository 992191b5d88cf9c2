// Stand-in for UnityEngine.UI, UnityEngine.Events and UnityEngine.EventSystems: the widgets keep
// their state and fire their events; the host clicks and types into them.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void Invoke() { foreach (UnityAction a in _listeners.ToArray()) a(); }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in _listeners.ToArray()) a(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic { }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged { get; } = new ToggleEvent();
        private bool _isOn;

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard }
        public class SubmitEvent : UnityEvent<string> { }

        private static InputField _focused;
        /// <summary>
        /// Setting text raises no event here, while Unity's InputField raises onValueChanged when
        /// its text changes.
        /// </summary>
        public string text { get; set; } = "";
        public Graphic placeholder { get; set; }
        public Text textComponent { get; set; }
        public SubmitEvent onEndEdit { get; } = new SubmitEvent();
        public bool isFocused => _focused == this && gameObject.activeInHierarchy;
        public void ActivateInputField() => _focused = this;

        public void DeactivateInputField()
        {
            if (_focused != this) return;
            _focused = null;
            onEndEdit.Invoke(text);
        }
    }
}
