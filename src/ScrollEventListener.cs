using UnityEngine;

/// <summary>
/// Listener for touches that ScrollView passes on when they fall inside its visible bounds. Kept
/// apart from TouchEventListener, so SimpleBtn never calls it directly.
/// </summary>
public class ScrollEventListener : MonoBehaviour {
	public TouchEvent.EventType m_eventType = TouchEvent.EventType.Click;

	public delegate void doEventCallback(GameObject sender, TouchEvent evt);

	public ScrollEventListener.doEventCallback m_callback;

	public ScrollEventListener setEventType (TouchEvent.EventType eventType) {
		m_eventType = eventType;
		return this;
	}

	public ScrollEventListener addCallback (ScrollEventListener.doEventCallback callback) {
		m_callback += callback;
		return this;
	}
}
