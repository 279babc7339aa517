using UnityEngine;

/// <summary>
/// Popup that closes itself on the first click anywhere on it.
/// </summary>
public class UISoon : MonoBehaviour {
	// Use this for initialization
	void Start () {
        gameObject.AddComponent<TouchEventListener>().setEventType (TouchEvent.EventType.Click).addCallback (new TouchEventListener.doEventCallback (doTouchCallback));
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    protected void doTouchCallback(GameObject sender,TouchEvent evt) {
        Destroy(gameObject);
    }
}
