/*
 * Carries one touch through the button pipeline: SimpleBtn fills in the position, type and target,
 * and listeners read them through the getters.
 */
using System;
using UnityEngine;

public class TouchEvent
{
	public Vector3 m_vPos;
	public Vector3 m_vLocalPos;
	public int m_iTouchIndex;
	public GameObject m_goTarget;

	/// <summary>
	/// Up is the type a touch keeps when its phase matches no branch in SimpleBtn.getTouchEvent.
	/// </summary>
	public EventType m_eventType = EventType.Up;

	public GameObject Target { 		
		get {
			return m_goTarget;
		}
	}

	public Vector3 Pos { 		
		get {
			return m_vPos;
		}
	}

	public Vector3 LocalPos { 		
		get {
			return m_vLocalPos;
		}
	}

	public EventType Type { 		
		get {
			return m_eventType;
		}
	}

	public int TouchIndex { 		
		get {
			return m_iTouchIndex;
		}
	}

	public enum EventType {
		Up = 1,
		Down = 2,
		Move = 3,
		Click = 4
	}
}
