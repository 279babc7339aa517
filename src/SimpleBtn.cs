/*
 * Turns each frame's touches into button visuals and listener callbacks. Update reads
 * Input.touches into TouchEvent objects and looks for the first one whose ray lands on this
 * button. It sets the state to Down, Over or Out and bubbles the event up the hierarchy to
 * TouchEventListener components; with no hit, the state falls back to Out. changeBtnState then
 * shows only the object for the current state. m_bDown and m_vDownPos persist across frames so
 * that a Down followed by an Up without much drift becomes a Click.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SimpleBtn : MonoBehaviour {
	public GameObject	m_goOut;
	public GameObject	m_goOver;
	public GameObject	m_goDown;
	/// <summary>
	/// Current visual state. Update resets it to Out in any frame where no touch hit this button,
	/// so Over and Down last only while a finger stays on it.
	/// </summary>
	public BtnState m_btnState = BtnState.Out;
	/// <summary>
	/// When false, getRayHit skips this button and keeps walking up to a parent SimpleBtn, so the
	/// touch goes to that parent or to nobody.
	/// </summary>
	public bool m_bTouchEnabled = true;
	/// <summary>
	/// World-space position of the last Down.
	/// </summary>
	protected Vector3 m_vDownPos;
	/// <summary>
	/// Whether the current press still counts as a click. Move clears it after more than 20 world
	/// units of drift, and Update clears it whenever the state falls to Out or no touches exist.
	/// </summary>
	protected bool	m_bDown;

	/// <summary>
	/// Maximum ray length passed to Physics.Raycast in getRayHit.
	/// </summary>
	protected int m_iRayDis = 2000;

	void Update () {
		List<TouchEvent> listEvt = getTouchEvent ();
		int iNum = listEvt.Count;
		bool bTouched = false;
		if (iNum > 0) {
			bTouched = handleTouch (listEvt);
		} else {
			m_bDown = false;
		}

		// A frame with touches that all miss still drops the state to Out, and the next check then
		// cancels any pending click.
		if (bTouched == false) {
			if (m_btnState != BtnState.Out) {
				m_btnState = BtnState.Out;
			}
		}

		if (m_btnState == BtnState.Out) {
			m_bDown = false;
		}

		changeBtnState ();
	}

	/// <summary>
	/// Toggles every Renderer and Collider in the object and its children, so a hidden state object
	/// also stops catching raycasts. A null object is ignored.
	/// </summary>
	protected void setEnabled (GameObject gameObject, bool bEnabled) {
		if (gameObject != null) {
			Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
			Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();

			foreach (Renderer each in renderers) {
				each.enabled = bEnabled;
			}

			foreach (Collider each in colliders) {
				each.enabled = bEnabled;
			}
		}
	}

	/// <summary>
	/// If the object for the current state is unassigned, nothing is toggled and the previous
	/// visuals stay. For example, state Over with m_goOver null keeps whichever object was last
	/// shown.
	/// </summary>
	protected void changeBtnState () {
		if (m_btnState == BtnState.Out && m_goOut == null) return;
		if (m_btnState == BtnState.Over && m_goOver == null) return;
		if (m_btnState == BtnState.Down && m_goDown == null) return;

		setEnabled (m_goOut, m_btnState == BtnState.Out);
		setEnabled (m_goOver, m_btnState == BtnState.Over);
		setEnabled (m_goDown, m_btnState == BtnState.Down);
	}

	/// <summary>
	/// Only the first touch that both hits this button and passes the lock check is handled; the
	/// break leaves later touches unprocessed by this button this frame.
	/// </summary>
	protected bool handleTouch (List<TouchEvent> listTouch) {
		bool bTouched = false;

		int iNum = listTouch.Count;
		int i = 0;
		TouchEvent evt = null;

		Camera camera = GameConfig.getInstance ().m_mainCamera;

		for(i = 0; i < iNum; i++) {
			evt = listTouch[i];
			if (isRayHit (camera, evt.m_vPos)) {
				// While AccData holds a lock button, only that button and the three buttons named
				// here respond; gameObject.name must match exactly.
				if (AccData.getInstance ().m_goLockBtn == null || this.gameObject.name.Equals ("UIConfirm/EnterBtn") || this.gameObject.name.Equals ("UIConfirm/CancelBtn")
				|| this.gameObject.name.Equals("UIFail/EnterBtn") || this.gameObject == AccData.getInstance ().m_goLockBtn)
				{
					evt.m_goTarget = gameObject;

					// Overwrites the screen position with a world position. As a result,
					// m_vDownPos and the 20-unit drift test below are in world units, and
					// listeners receive world and Stage-local positions.
					evt.m_vPos = camera.ScreenToWorldPoint(evt.m_vPos);
					evt.m_vLocalPos = GameConfig.getInstance().Stage.GetComponent<Transform>().InverseTransformPoint(evt.m_vPos);

					if (evt.m_eventType == TouchEvent.EventType.Down) {
						m_btnState = BtnState.Down;
						m_vDownPos = evt.m_vPos;
						m_bDown = true;
						dispatchEvent(evt);
					} else if(evt.m_eventType == TouchEvent.EventType.Move) {
						m_btnState = BtnState.Over;
						if (m_bDown) {
							Vector3 vPos = evt.m_vPos;
							// Planar distance from the press point, ignoring z. For example, from
							// (0,0) to (15,16) is about 21.9, which exceeds 20 and cancels the
							// click.
							float diff = (new Vector3(vPos.x - m_vDownPos.x, vPos.y - m_vDownPos.y, 0)).magnitude;
							if (diff > 20) {
								m_bDown = false;
							}
						}
						dispatchEvent(evt);
					} else if (evt.m_eventType == TouchEvent.EventType.Up) {
						// Dispatches Up first, then retypes the same object as Click and
						// dispatches it again, so after this the event reads Click.
						m_btnState = BtnState.Out;
						dispatchEvent(evt);
						if (m_bDown) {
							evt.m_eventType = TouchEvent.EventType.Click;
							dispatchEvent(evt);
						}
					}

					bTouched = true;
					break;
				}
			}
		}

		return bTouched;
	}

	/// <summary>
	/// Walks from the target through every ancestor up to the root, invoking each
	/// TouchEventListener whose type matches. Sender is the listener's own object, while evt.Target
	/// stays the button.
	/// </summary>
	protected void dispatchEvent (TouchEvent touchEvt) {
		TouchEventListener[] arrListener = null;
		TouchEventListener listener = null;
		int iNum = 0;

		int i = 0;

		Transform transform = touchEvt.m_goTarget.GetComponent<Transform>();
		for (; transform != null; transform = transform.parent) {
			GameObject gameObject = transform.gameObject;
			arrListener = gameObject.GetComponents<TouchEventListener>();
			iNum = arrListener.Length;
			for(i = 0; i < iNum; i++) {
				listener = arrListener[i];
				if (listener.m_eventType == touchEvt.Type) {
					listener.m_callback(listener.gameObject, touchEvt);
				}
			}
		}
	}

	/// <summary>
	/// Builds a fresh list each frame. A Canceled phase matches no branch and keeps the Up default
	/// from TouchEvent. The Vector2 touch position becomes a Vector3 with z 0.
	/// </summary>
	protected List<TouchEvent> getTouchEvent () {
		List<TouchEvent> listEvt = new List<TouchEvent>();
		TouchEvent evt = null;
		int i = 0;
		int iNum = Input.touchCount;

		for (i = 0; i < iNum; i++) {
			Touch touch = Input.touches[i];
			evt = new TouchEvent();
			evt.m_vPos = touch.position;

			if (touch.phase == TouchPhase.Began) {
				evt.m_eventType = TouchEvent.EventType.Down;
			} else if (touch.phase == TouchPhase.Ended) {
				evt.m_eventType = TouchEvent.EventType.Up;
			} else if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary) {
				evt.m_eventType = TouchEvent.EventType.Move;
			}
			evt.m_iTouchIndex = i;
			listEvt.Add(evt);
		}

		return listEvt;
	}

	/// <summary>
	/// Tests layers in the array's fixed order, and the first layer whose ray finds a touch-enabled
	/// SimpleBtn decides: the result is true only if that button is this one. Layers listed after
	/// this button's own layer are never tested, so they cannot block it.
	/// </summary>
	protected bool isRayHit (Camera camera, Vector3 vPos) {
		int[] iArrLayer = new int[] {20, 12, 11, 0, 5, 9, 8, 10};
		int i = 0;
		GameObject hitObj = null;
		int iLayer = 0;

		int iCount = iArrLayer.Length;
		for (i = 0; i < iCount; i++) {
			iLayer = iArrLayer[i];
			hitObj = getRayHit (camera, vPos, 1 << iLayer);
			if (hitObj != null) {
				return (hitObj.GetComponent<SimpleBtn> () == this);
			}
			if (iLayer == this.gameObject.layer) {
				break;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the nearest touch-enabled SimpleBtn at or above the collider hit on the masked
	/// layer. Returns null if the ray hits nothing within m_iRayDis or no such button sits on the
	/// parent chain.
	/// </summary>
	protected GameObject getRayHit (Camera camera, Vector3 vPos, int iLayerMask) {		
		Transform transform = null;
		RaycastHit hitRay;
		SimpleBtn btn = null;

		Ray ray = camera.ScreenPointToRay(vPos);
		if (Physics.Raycast(ray, out hitRay, m_iRayDis, iLayerMask)) {
			transform = hitRay.collider.GetComponent<Transform>();
			while(transform != null) {
				btn = transform.GetComponent<SimpleBtn>();
				if (btn != null && btn.m_bTouchEnabled) {
					return btn.gameObject;
				}
				transform = transform.parent;
			}
		}
		return null;
	}

	public enum BtnState {
		Out = 1,
		Over = 2,
		Down = 3
	}
}
