// Stand-in for the Unity engine: UI components, events and the event system types the scripts name. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public class PointerEventData { }

    public abstract class BaseRaycaster : MonoBehaviour
    {
        protected virtual void Start() { }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public bool interactable = true;
    }

    public class InputField : MonoBehaviour
    {
        /// <summary>
        /// Only two of Unity's content types exist here. Password keeps Unity's numeric value 7, so
        /// a cast from that number gives the same member as in Unity.
        /// </summary>
        public enum ContentType { Standard, Password = 7 }
        public class SubmitEvent : UnityEvent<string> { }

        string textValue = "";
        public SubmitEvent onEndEdit = new SubmitEvent();
        public ContentType contentType;

        public string text { get { return textValue; } set { textValue = value ?? ""; } }

        // Nothing is drawn or focused here.
        public void ForceLabelUpdate() { }
        public void Select() { }
    }
}
