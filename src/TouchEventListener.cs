/*
 * Component invoked by SimpleBtn's bubbling dispatch when its m_eventType equals the event's type;
 * the setters return this for chaining.
 */
using UnityEngine;

public class TouchEventListener : MonoBehaviour {
	public TouchEvent.EventType m_eventType = TouchEvent.EventType.Click;

	public delegate void doEventCallback(GameObject sender, TouchEvent evt);

	public TouchEventListener.doEventCallback m_callback;

	public TouchEventListener setEventType (TouchEvent.EventType eventType) {
		m_eventType = eventType;
		return this;
	}

	public TouchEventListener addCallback (TouchEventListener.doEventCallback callback) {
		// This is a multicast delegate, so adding the same callback twice makes it run twice.
		m_callback += callback;
		return this;
	}

	public TouchEventListener removeCallback (doEventCallback callback) {
		m_callback -= callback;
		return this;
	}
}
