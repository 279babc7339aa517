// Stand-in for the Unity engine (plain; renders nothing): the uGUI parts the account pages use
// (Text, InputField, Toggle), the event system that focuses an input field, and scene loading.
using System;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour { }
    public class Text : Graphic { public string text = ""; }

    /// <summary>A text field: a tap gives it focus, and the host's typing sets its text.</summary>
    public class InputField : Behaviour, UnityEngine.EventSystems.IPointerClickHandler
    {
        public string text = "";
        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }
    }

    /// <summary>A check box: a tap flips it.</summary>
    public class Toggle : Behaviour, UnityEngine.EventSystems.IPointerClickHandler
    {
        public bool isOn = true;
        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) { isOn = !isOn; }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }

    public class BaseEventData { public BaseEventData(EventSystem es) { } }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem es) : base(es) { }
    }

    public class EventSystem
    {
        public static EventSystem current = new EventSystem();
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject go, BaseEventData data) { currentSelectedGameObject = go; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
