/*
 * Lets two fingers pinch to scale and pan m_goContain, keeping the result within m_rcBounds. Start
 * attaches Up and Move listeners to the shared stage object, the first Update attaches a Down
 * listener to this object, and OnDestroy removes the two stage listeners. doTouchCallback records
 * the touch points; once both are down, it takes a snapshot of the container's position and scale
 * and enters Scale. doStageTouchCallback rescales from that snapshot on each move and returns to
 * Ready on a release. Every frame, updateSize refreshes the content rectangle that getLimitX and
 * getLimitY use to center or clamp the position.
 */
using UnityEngine;

public class Scalable : MonoBehaviour
{
    public enum State
    {
        Init = 1,
        Scale = 2,
        Stop= 3,
        Ready = 4,
    }

    public float m_fMax = 1.0f;
    public float m_fMin = 0.5f;
    public Rect m_rcBounds = new Rect();

    public GameObject m_goContain;
    public bool m_bFixSize = false;
    public Rect m_rcSize = new Rect();

    public float m_fScale = 1;
    public Vector3 m_vPos = new Vector3();
    /// <summary>
    /// Sum of the x and y gaps between the two touches when scaling began, not the straight-line
    /// distance.
    /// </summary>
    public float m_fPosDiff = 0.0f;

    public bool m_bDown1 = false;
    public Vector3 m_vDown1 = new Vector3();
    public bool m_bDown2 = false;
    public Vector3 m_vDown2 = new Vector3();

    public State m_state = State.Init;

    protected TouchEventListener m_upListener = null;
    protected TouchEventListener m_moveListener = null;

    void Start()
    {
        m_upListener = GameConfig.getInstance().Stage.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Up).addCallback(doStageTouchCallback);
        m_moveListener = GameConfig.getInstance().Stage.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Move).addCallback(doStageTouchCallback);
    }

    void OnDestroy()
    {
        Destroy(m_upListener);
        Destroy(m_moveListener);
    }

    void Update()
    {
        updateScalable();
    }

    protected void updateScalable()
    {
        // Runs before the Init check, so the content rectangle is current every frame, whether or
        // not a pinch is active.
        updateSize();
        if(m_state == State.Init)
        {
            // Runs once, because the state leaves Init right after. Down is heard only on this
            // object, while Up and Move are heard on the stage, so a pinch must start on this
            // object but can move or end anywhere.
            gameObject.AddComponent<TouchEventListener>().setEventType(TouchEvent.EventType.Down).addCallback(doTouchCallback);
            m_state = State.Ready;
        }
    }

    protected void doStageTouchCallback(GameObject sender, TouchEvent evt)
    {
        if(m_state != State.Scale)
            return;
        if(evt.Type == TouchEvent.EventType.Up)
        {
            m_bDown1 = false;
            m_bDown2 = false;
            m_state = State.Ready;
            return;
        }

        if(m_state == State.Scale)
        {
            Transform tParent = m_goContain.GetComponent<Transform>().parent;
            if(evt.Type == TouchEvent.EventType.Move)
            {
                if(evt.TouchIndex == 0)
                {
                    m_vDown1 = tParent.InverseTransformPoint(evt.Pos);
                }
                else if(evt.TouchIndex == 1)
                {
                    m_vDown2 = tParent.InverseTransformPoint(evt.Pos);
                }
            }

            float fPosDiff = Mathf.Abs(m_vDown1.x - m_vDown2.x) + Mathf.Abs(m_vDown1.y - m_vDown2.y);
            // Each move is measured against the snapshot, not the previous frame. Example: a
            // starting gap of 100, a current gap of 200 and a starting scale of 0.6 give 1.2,
            // which is clamped to m_fMax 1.0.
            float fScale = fPosDiff / m_fPosDiff;
            float fNewScale = fScale * m_fScale;

            fNewScale = Mathf.Max(fNewScale, m_fMin);
            fNewScale = Mathf.Min(fNewScale, m_fMax);

            // Recomputes the ratio from the clamped scale so the position matches the scale
            // actually applied: in the example 1.0 / 0.6 ≈ 1.67 rather than 2.
            fScale = fNewScale / m_fScale;

            Vector3 vCenter = new Vector3(m_vDown1.x + (m_vDown2.x - m_vDown1.x) / 2.0f, m_vDown1.y + (m_vDown2.y - m_vDown1.y) / 2.0f, 0.0f);
            // Equals vCenter + fScale * (m_vPos - vCenter), which scales the starting position
            // about the current midpoint of the two touches.
            Vector2 v2Pos = new Vector2(m_vPos.x * fScale + vCenter.x + fScale * (-vCenter.x), m_vPos.y * fScale + vCenter.y + fScale * (-vCenter.y));
            v2Pos = getLimitX(v2Pos);
            v2Pos = getLimitY(v2Pos);

            Vector3 v3Pos = m_goContain.GetComponent<Transform>().localPosition;
            m_goContain.GetComponent<Transform>().localPosition = new Vector3(v2Pos.x, v2Pos.y, v3Pos.z);
            m_goContain.GetComponent<Transform>().localScale = new Vector3(fNewScale, fNewScale, 1.0f);
        }
    }

    protected void doTouchCallback(GameObject sender, TouchEvent evt)
    {
        Transform tParent = m_goContain.GetComponent<Transform>().parent;
        if(evt.Type == TouchEvent.EventType.Down)
        {
            if(evt.TouchIndex == 0)
            {
                // Points are stored in the parent's local space, the same space as the container's
                // localPosition, so they can be combined directly with m_vPos.
                m_vDown1 = tParent.InverseTransformPoint(evt.Pos);
                m_bDown1 = true;
            }
            else if(evt.TouchIndex == 1)
            {
                m_vDown2 = tParent.InverseTransformPoint(evt.Pos);
                m_bDown2 = true;
            }

            // The snapshot is taken only on entering Scale. A further Down while already scaling
            // updates a touch point but keeps the baseline.
            if(m_state != State.Scale && m_bDown1 && m_bDown2)
            {
                m_fPosDiff = Mathf.Abs(m_vDown1.x - m_vDown2.x) + Mathf.Abs(m_vDown1.y - m_vDown2.y);
                m_vPos = m_goContain.GetComponent<Transform>().localPosition;
                m_fScale = m_goContain.GetComponent<Transform>().localScale.x;
                m_state = State.Scale;
            }
        }
    }

    protected void updateSize()
    {
        if(!m_bFixSize)
        {
            Vector3 vPos = m_goContain.GetComponent<Transform>().localPosition;
            // Subtracting the container's position makes m_rcSize an offset, so adding a candidate
            // position gives where the content would lie in parent space.
            m_rcSize = get2DRenderRect(m_goContain);
            m_rcSize.x -= vPos.x;
            m_rcSize.y -= vPos.y;
        }
    }

    protected Rect get2DRenderRect(GameObject gameObject)
    {
        Renderer[] tRenderers = gameObject.GetComponentsInChildren<Renderer>();
        int iDataLen = tRenderers.Length;
        Rect rcRect = new Rect();
        if(iDataLen > 0)
        {
            Bounds bounds = tRenderers[0].bounds;
            for(int i = 1; i < iDataLen; i++)
            {
                bounds.Encapsulate(tRenderers[i].bounds);
            }
            
            Transform tParent = gameObject.GetComponent<Transform>().parent;
            Vector3 vMin = new Vector3(bounds.min.x, bounds.min.y, 0.0f);
            Vector3 vMax = new Vector3(bounds.max.x, bounds.max.y, 0.0f);
            vMin = tParent.InverseTransformPoint(vMin);
            vMax = tParent.InverseTransformPoint(vMax);

            // x is the left edge and y the top edge, with height measured downward, which is how
            // getLimitY reads both rectangles. With no child renderers, a zero rectangle is
            // returned.
            rcRect = new Rect(vMin.x, vMax.y, vMax.x-vMin.x, vMax.y-vMin.y);
        }

        return rcRect;
    }

    protected Vector2 getLimitX(Vector2 v2Pos)
    {
        if(m_rcSize.width < m_rcBounds.width)
        {
            // Content narrower than the bounds is centered, and the pinch position is ignored.
            v2Pos.x = m_rcBounds.x + m_rcBounds.width / 2 - (m_rcSize.x + m_rcSize.width / 2);
        }
        else
        {
            // fMax is the lowest allowed x, which aligns the right edges, and fMin the highest,
            // which aligns the left edges. Example: bounds with x 0 and width 100, and content
            // with x -10 and width 200, limit x to -90 through 10.
            float fMax = Mathf.FloorToInt(m_rcBounds.xMax - m_rcSize.xMax);
            float fMin = Mathf.FloorToInt(m_rcBounds.x - m_rcSize.x);
            v2Pos.x = Mathf.Max(v2Pos.x, fMax);
            v2Pos.x = Mathf.Min(v2Pos.x, fMin);
        }

        return v2Pos;
    }

    protected Vector2 getLimitY(Vector2 v2Pos)
    {
        if(m_rcSize.height < m_rcBounds.height)
        {
            v2Pos.y = m_rcBounds.y - m_rcBounds.height / 2 - (m_rcSize.y - m_rcSize.height / 2);
        }
        else
        {
            // With y as the top edge, fMax is the highest allowed y, which aligns the bottom
            // edges, and fMin the lowest, which aligns the top edges. Example: bounds with y 0 and
            // height 100, and content with y 10 and height 200, limit y to -10 through 90.
            float fMax = Mathf.FloorToInt(m_rcBounds.y - m_rcBounds.height - (m_rcSize.y - m_rcSize.height));
            float fMin = Mathf.FloorToInt(m_rcBounds.y - m_rcSize.y);
            v2Pos.y = Mathf.Min(v2Pos.y, fMax);
            v2Pos.y = Mathf.Max(v2Pos.y, fMin);
        }

        return v2Pos;
    }
}
