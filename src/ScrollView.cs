/*
 * Lets the user drag the m_goContain object within the local rectangle m_rcBounds, whose y is its
 * top edge and which extends height units downward. Touch events arrive through TouchEventListener
 * components added to the stage object in Start and to this object on the first Update; a Down
 * inside the bounds enters Drag, Move shifts the content by the pointer delta, and Up returns to
 * Stop. While dragging the content may leave its limits; m_vLimitPos remembers the clamped target
 * and m_bOutside whether it was left. In Stop, each Update re-measures the content and moves it
 * back by at most m_fForce units. An optional m_goBar is shown only while dragging, and events
 * inside the bounds are forwarded to ScrollEventListener components on this object and its
 * ancestors.
 */
using System;
using UnityEngine;

public class ScrollView : MonoBehaviour
{
    /// <summary>
    /// Which axes a drag moves the content along, and so which axes are clamped and eased back.
    /// </summary>
    public enum DragType
    {
         Free = 1
        ,Horizontal
        ,Vertical
    };

    /// <summary>
    /// Free turns off easing back in Stop; Inside and Outside also choose which size mismatch
    /// isScrollView treats as not scrollable. The private m_vLimitType and m_hLimitType only take
    /// Inside or Outside, set from whether the content is larger than the bounds.
    /// </summary>
    public enum LimitType
    {
         Inside = 1
        ,Outside
        ,Free
    }

    /// <summary>
    /// Init registers this object's own listeners on the first Update; Drag follows Move events;
    /// Stop eases content back; End keeps Down events from starting a drag.
    /// </summary>
    public enum State
    {
         Init = 1
        ,Drag
        ,Stop
        ,End
    }

    public GameObject   m_goContain;
    public GameObject   m_goBar;

    public bool         m_bFixSize;
    public bool         m_bDragMap;
    public bool         m_bStageTouch;
    public bool         m_bSizePositive;

    public DragType     m_dragType      = DragType.Free;
    public LimitType    m_limitType     = LimitType.Inside;
  
    /// <summary>
    /// m_rcBounds and m_rcSize store y as the top edge with height extending downward; m_rcSize is
    /// relative to the container's position.
    /// </summary>
    public Rect         m_rcBounds      = new Rect();
    public Vector3      m_vLastPos      = new Vector3();

    public Rect         m_rcSize        = new Rect();
    public Rect         m_rcBarSize     = new Rect();

    public State        m_state         = State.Init;
    
    /// <summary>
    /// The drag position clamped to the limits; doRevertPos moves the content toward it.
    /// </summary>
    private Vector3     m_vLimitPos     = new Vector3();

    private bool        m_bOutside;
    /// <summary>
    /// Distance moved per Update when easing back: a gap of 250 units closes to 150, then 50, then
    /// snaps to the target.
    /// </summary>
    private float       m_fForce        = 100.0f;

    private LimitType   m_vLimitType    = LimitType.Inside;
    private LimitType   m_hLimitType    = LimitType.Inside;
    
    protected TouchEventListener m_upListener           = null;
    protected TouchEventListener m_moveListener         = null;
    protected TouchEventListener m_downListener         = null;
    protected TouchEventListener m_clickListener        = null;
    
	// Use this for initialization
	void Start ()
    {
        Vector3 vPos = m_goContain.GetComponent<Transform>().localPosition;
        // Content taller or wider than the bounds is Outside on that axis, otherwise Inside; these
        // flags pick the formulas in getMinPos and getMaxPos.
        m_vLimitType = m_rcSize.height > m_rcBounds.height ? LimitType.Outside : LimitType.Inside;
        m_hLimitType = m_rcSize.width > m_rcBounds.width ? LimitType.Outside : LimitType.Inside;

        // Start uses m_rcSize as it was set beforehand, because updateSize is first called from
        // Update.
        vPos = getLimitX( vPos );
        vPos = getLimitY( vPos );

        m_goContain.GetComponent<Transform>().localPosition = vPos;

        if( m_goBar != null )
        {
            vPos = m_goBar.GetComponent<Transform>().localPosition;
            // The bar's rect is stored relative to the bar's own position, so later placement can
            // subtract its offset.
            m_rcBarSize = get2DRenderRect( m_goBar );
            m_rcBarSize.x -= vPos.x;
            m_rcBarSize.y -= vPos.y;

            // The bar begins at the top edge of the bounds and stays hidden until a drag starts.
            vPos.y = m_rcBounds.y;
            m_goBar.GetComponent<Transform>().localPosition = vPos;

            setEnabled( m_goBar, false );
        }

        // These listeners live on the shared stage object, not on this one, so OnDestroy must
        // destroy them; they supply the Move and Up events that carry a drag however it started.
        m_upListener = GameConfig.getInstance().Stage.AddComponent<TouchEventListener>().
            setEventType( TouchEvent.EventType.Up ).
            addCallback( doStageTouchCallback );

        m_moveListener = GameConfig.getInstance().Stage.AddComponent<TouchEventListener>().
            setEventType( TouchEvent.EventType.Move ).
            addCallback( doStageTouchCallback );

        m_downListener = GameConfig.getInstance().Stage.AddComponent<TouchEventListener>().
            setEventType( TouchEvent.EventType.Down ).
            addCallback( doStageTouchCallback );

        m_clickListener = GameConfig.getInstance().Stage.AddComponent<TouchEventListener>().
            setEventType( TouchEvent.EventType.Click ).
            addCallback( doStageTouchCallback );
    }

    /// <summary>
    /// 被破棄時に呼ばれる
    /// </summary>
    void OnDestroy()
    {
        Destroy( m_upListener );
        Destroy( m_moveListener );
        Destroy( m_downListener );
        Destroy( m_clickListener );
    }
	
    /// <summary>
    ///  Update is called once per frame
    /// </summary>
    void Update()
    {
        updateDrag();        
    }

    /// <summary>
    /// 最小の場所の取得
    /// </summary>
	protected Vector3 getMinPos()
    {
        Vector3 vPos =  new Vector3();

        // Shorter content is bottom-aligned at the minimum, taller content top-aligned. With
        // bounds y 0 and height 100, content of height 50 at y 0 gives -50, content of height 300
        // gives 0. Horizontally, narrower content is left-aligned and wider content right-aligned.
        if( m_vLimitType == LimitType.Inside )
        {
            vPos.y = m_rcBounds.y - m_rcBounds.height - ( m_rcSize.y - m_rcSize.height );
        }
        else
        {
            vPos.y = m_rcBounds.y - m_rcSize.y;
        }

        if( m_hLimitType == LimitType.Inside )
        {
 	        vPos.x = m_rcBounds.x - m_rcSize.x;
        }
        else
        {
            vPos.x = m_rcBounds.xMax - m_rcSize.xMax;
        }

        return vPos;
    }

    /// <summary>
    /// 最大の場所の取得
    /// </summary>
    protected Vector3 getMaxPos()
    {
        Vector3 vPos = new Vector3();

        // The opposite alignments from getMinPos, so the minimum never exceeds the maximum: the
        // same examples give 0 for the 50-high content and 200 for the 300-high content, which can
        // then scroll through 200 units.
        if( m_vLimitType == LimitType.Inside)
        {
            vPos.y = m_rcBounds.y - m_rcSize.y;
        }
        else
        {
            vPos.y = m_rcBounds.y - m_rcBounds.height - (m_rcSize.y - m_rcSize.height);
        }

        if( m_hLimitType == LimitType.Inside )
        {
            vPos.x = m_rcBounds.xMax - m_rcSize.xMax;
        }
        else
        {
            vPos.x = m_rcBounds.x - m_rcSize.x;
        }

        return vPos;    
    }

    /// <summary>
    /// 外側かどうか
    /// </summary>
	protected bool isOutside(Vector3 vLocalPos)
    {
        Vector3 vMinPos = getMinPos();
        Vector3 vMaxPos = getMaxPos();

         // Tests the unclamped position only on the axes the drag type moves, against the same
         // limits getLimitX and getLimitY clamp to.
         if (m_dragType == DragType.Horizontal)
         {
             return vLocalPos.x < vMinPos.x || vLocalPos.x > vMaxPos.x;
         }
         else if (m_dragType == DragType.Vertical)
         {
             return vLocalPos.y < vMinPos.y || vLocalPos.y > vMaxPos.y;
         }
         else
         {
             return vLocalPos.x < vMinPos.x || vLocalPos.y < vMinPos.y || vLocalPos.x > vMaxPos.x || vLocalPos.y > vMaxPos.y;
         }
    }

    /// <summary>
    /// X方向の制約の取得
    /// </summary>
    public Vector3 getLimitX( Vector3 vLocalPos )
    {
          Vector3 vMinPos = getMinPos();
          Vector3 vMaxPos = getMaxPos();

          // Both branches clamp x into the range from min to max; the order of Min and Max differs
          // but gives the same result while min is not above max. m_hLimitType is only ever Inside
          // or Outside, so one branch always applies.
          if( m_hLimitType == LimitType.Inside )
          {
              vLocalPos.x = Mathf.Min(vLocalPos.x, vMaxPos.x);
              vLocalPos.x = Mathf.Max(vLocalPos.x, vMinPos.x);
          }
          else if( m_hLimitType == LimitType.Outside )
          {
              vLocalPos.x = Mathf.Max( vLocalPos.x, vMinPos.x );
              vLocalPos.x = Mathf.Min( vLocalPos.x, vMaxPos.x );
          }

          return vLocalPos;   
    }

    /// <summary>
    /// Y方向の制約の取得
    /// </summary>
    public Vector3 getLimitY(Vector3 vLocalPos)
    {
        Vector3 vMinPos = getMinPos();
        Vector3 vMaxPos = getMaxPos();

        if (m_vLimitType == LimitType.Inside)
        {
            vLocalPos.y = Mathf.Max( vLocalPos.y, vMinPos.y );
            vLocalPos.y = Mathf.Min( vLocalPos.y, vMaxPos.y );
        }
        else if (m_vLimitType == LimitType.Outside)
        {
            vLocalPos.y = Mathf.Min( vLocalPos.y, vMaxPos.y );
            vLocalPos.y = Mathf.Max( vLocalPos.y, vMinPos.y );
        }

        return vLocalPos;
    }

    /// <summary>
    /// 2D画面の描画矩形の取得
    /// </summary>
    public Rect get2DRenderRect(GameObject gameObject )
    {
        Rect rect = new Rect();

        // Unites the world bounds of every Renderer on the object and its children, then converts
        // the min and max corners into the parent's local space, so the parent must exist. The
        // rect keeps x at the left and y at the top, like m_rcBounds; with no renderers an empty
        // rect is returned.
        Renderer[] arrRenderer = gameObject.GetComponentsInChildren<Renderer>();
        int iRenderNum = arrRenderer.Length;
        
        if(iRenderNum > 0 )
        {
            Bounds boundPosRect = arrRenderer[0].bounds;

            for( int i=1; i<iRenderNum; ++i )
            {
                boundPosRect.Encapsulate( arrRenderer[i].bounds );
            }

            Transform parent = gameObject.GetComponent<Transform>().parent;
            Vector3 vMin = new Vector3( boundPosRect.min.x, boundPosRect.min.y, 0.0f );
            Vector3 vMax = new Vector3(boundPosRect.max.x, boundPosRect.max.y, 0.0f );

            vMin = parent.InverseTransformPoint(vMin);
            vMax = parent.InverseTransformPoint(vMax);

            rect = new Rect(vMin.x, vMax.y, vMax.x - vMin.x, vMax.y - vMin.y);
        }
        
        return rect;
    }

    /// <summary>
    /// 描画の有効化
    /// </summary>
    public void setEnabled(GameObject gameObject, bool bEnabled )
    {
        if( gameObject != null )
        {
            Renderer[] arrRenderer = gameObject.GetComponentsInChildren<Renderer>();
            foreach( Renderer renderer in arrRenderer )
            {
                renderer.enabled = bEnabled;
            }
        }
    }

    /// <summary>
    /// サイズの更新
    /// </summary>
    public void doUpdateSize()
    {
        updateSize();
        // Limit types are re-derived after every size update, so content that grows past the
        // bounds switches from the Inside to the Outside formulas.
        m_vLimitType = m_rcSize.height > m_rcBounds.height ? LimitType.Outside : LimitType.Inside;
        m_hLimitType = m_rcSize.width > m_rcBounds.width ? LimitType.Outside : LimitType.Inside;
    }

    /// <summary>
    /// ドラッグの更新
    /// </summary>
    protected void updateDrag()
    {
        // Called every Update, so the content is re-measured each frame unless m_bFixSize is set.
        doUpdateSize();

        if( m_state == State.Init )
        {
    		// Runs once: these listeners sit on this object itself, and leaving Init prevents
    		// adding them again.
    		gameObject.AddComponent<TouchEventListener>().
                setEventType(TouchEvent.EventType.Up).
                addCallback(doTouchCallback);

    		gameObject.AddComponent<TouchEventListener>().
                setEventType(TouchEvent.EventType.Down).
                addCallback(doTouchCallback);

            gameObject.AddComponent<TouchEventListener>().
                setEventType(TouchEvent.EventType.Move).
                addCallback(doTouchCallback);

            gameObject.AddComponent<TouchEventListener>().
                setEventType(TouchEvent.EventType.Click).
                addCallback(doTouchCallback);

            m_state = State.Stop;
        }

        if( m_state == State.Stop )
        {
            if( m_goBar != null )
            {
                setEnabled( m_goBar, false );
            }

            // With m_bDragMap, content is moved back only from outside its limits; otherwise
            // content that is inside but not scrollable, per isScrollView, is also eased toward
            // getMaxPos.
            if (m_limitType != LimitType.Free)
            {
                if (m_bDragMap)
                {
                    if (m_bOutside)
                    {
                        doRevertPos();
                    }
                }
                else if (m_bOutside)
                {
                    doRevertPos();
                }
                else
                {
                    if (!isScrollView())
                    {
                        doRevertPos2();
                    }
                }
            }
        }

        if (m_state == State.Drag)
        {
            if( m_goBar != null )
            {
                updateScrollBar();
            }
        }
    }

    /// <summary>
    /// 戻り位置復帰2
    /// </summary>
    protected void doRevertPos2()
    {
        Vector3 vLocalPos = m_goContain.GetComponent<Transform>().localPosition;

        // Eases toward getMaxPos, the top-aligned position for vertically fitting content; unlike
        // doRevertPos it never clears m_bOutside, so it runs again on later Updates and holds the
        // target once reached.
        Vector3 vPos = getMaxPos();
        Vector3 v3 = new Vector3(vPos.x - vLocalPos.x, vPos.y - vLocalPos.y, 0.0f);

        if (m_dragType == DragType.Horizontal)
        {
            if (Mathf.Abs(v3.x) > m_fForce)
            {
                v3 = normalize(new Vector3(v3.x, 0.0f, 0.0f));
                vLocalPos.x += (v3.x * m_fForce);
            }
            else
            {
                vLocalPos.x = vPos.x;
            }
        }
        else if (m_dragType == DragType.Vertical)
        {
            if (Mathf.Abs(v3.y) > m_fForce)
            {
                v3 = normalize(new Vector3(0.0f, v3.y, 0.0f));
                vLocalPos.y += (v3.y * m_fForce);
            }
            else
            {
                vLocalPos.y = vPos.y;
            }
        }
        else if (m_dragType == DragType.Free)
        {
            // In Free mode the step is the unit direction times m_fForce, so the path is straight;
            // the snap happens only once both axes are within m_fForce.
            if (Mathf.Abs(v3.x) > m_fForce || Mathf.Abs(v3.y) > m_fForce)
            {
                v3 = normalize(v3);

                vLocalPos.x += (v3.x * m_fForce);
                vLocalPos.y += (v3.y * m_fForce);
            }
            else
            {
                vLocalPos.x = vPos.x;
                vLocalPos.y = vPos.y;
            }
        }

        m_goContain.GetComponent<Transform>().localPosition = vLocalPos;
    }

    /// <summary>
    /// 戻り位置復帰
    /// </summary>
    protected void doRevertPos()
    {
        Vector3 vLocalPos = m_goContain.GetComponent<Transform>().localPosition;

        Vector3 vPos = m_vLimitPos;
        Vector3 v3 = new Vector3( vPos.x - vLocalPos.x, vPos.y - vLocalPos.y, 0.0f );

        if( m_dragType == DragType.Horizontal )
        {
            if (Mathf.Abs(v3.x) > m_fForce)
            {
                v3 = normalize(new Vector3(v3.x, 0.0f, 0.0f));
                vLocalPos.x += (v3.x * m_fForce);
            }
            else
            {
                vLocalPos.x = vPos.x;
                // Reaching the target clears m_bOutside, which stops further calls from
                // updateDrag.
                m_bOutside = false;
            }
        }
        else if( m_dragType == DragType.Vertical )
        {
            if (Mathf.Abs(v3.y) > m_fForce)
            {
                v3 = normalize(new Vector3(0.0f, v3.y, 0.0f));
                vLocalPos.y += (v3.y * m_fForce);
            }
            else
            {
                vLocalPos.y = vPos.y;
                m_bOutside = false;
            }
        }
        else if( m_dragType == DragType.Free )
        {
            if (Mathf.Abs(v3.x) > m_fForce || Mathf.Abs(v3.y) > m_fForce)
            {
                v3 = normalize(v3);

                vLocalPos.x += (v3.x * m_fForce);
                vLocalPos.y += (v3.y * m_fForce);
            }
            else
            {
                vLocalPos.x = vPos.x;
                vLocalPos.y = vPos.y;
                m_bOutside = false;
            }      
        }

        m_goContain.GetComponent<Transform>().localPosition = vLocalPos;
    }

    /// <summary>
    /// マグニチュードの取得
    /// </summary>
    public float magnitude( Vector3 v )
    {
        return Mathf.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
    }

    /// <summary>
    /// 割り算の取得
    /// </summary>
    public Vector3 divideScalar( Vector3 v, float scalar )
    {
        if (scalar == 0)
        {
            // A zero-length vector is returned unchanged, so normalizing a zero gap gives zero.
            return new Vector3(v.x, v.y, v.z);
        }

        return new Vector3( v.x / scalar, v.y / scalar, v.z / scalar);
    }

    /// <summary>
    /// 正規化
    /// </summary>
    public Vector3 normalize(Vector3 v)
    {
        float length = magnitude(v);
        return divideScalar(v, length);   
    }

    /// <summary>
    /// サイズの更新
    /// </summary>
    protected void updateSize()
    {
        if( !m_bFixSize )
        {
            Vector3 vPos = m_goContain.GetComponent<Transform>().localPosition;
            m_rcSize = get2DRenderRect( m_goContain );
            // Subtracting the container position makes m_rcSize independent of scrolling, so
            // moving the content does not change its measured extent.
            m_rcSize.x -= vPos.x;
            m_rcSize.y -= vPos.y;

            // m_bSizePositive treats the content as starting at the container origin on the
            // dragged axes, ignoring any measured offset there.
            if( m_bSizePositive )
            {
                if( m_dragType == DragType.Vertical )
                {
                    m_rcSize.y = 0.0f;
                }
                else if( m_dragType == DragType.Horizontal )
                {
                    m_rcSize.x = 0.0f;
                }
                else if( m_dragType == DragType.Free )
                {
                    m_rcSize.x = 0.0f;
                    m_rcSize.y = 0.0f;
                }
            }
        }
    }

    /// <summary>
    /// バウンドタッチチェック
    /// </summary>
    protected bool isTouchBounds( Vector3 vPos )
    {
        // With m_rcBounds at y 0 and height 100, a local y of -30 maps to 30 and counts as inside,
        // while a local y of 10 maps to -10 and does not.
        Transform parent = m_goContain.GetComponent<Transform>().parent;
        Vector3 vLocalPos = parent.InverseTransformPoint(vPos);

        // Y is mirrored about the top edge before Contains, matching the top-edge-and-downward
        // layout of m_rcBounds.
        return m_rcBounds.Contains(new Vector2(vLocalPos.x, m_rcBounds.y + (m_rcBounds.y - vLocalPos.y)));
    }

    /// <summary>
    /// ステージタッチコールバック
    /// </summary>
    protected void doStageTouchCallback(GameObject sender, TouchEvent evt)
    {
        // A second finger ends any drag here, while doTouchCallback only ignores such events.
        if( Input.touchCount > 1 )
        {
            m_state = State.Stop;
            return;
        }

        if( evt.Type == TouchEvent.EventType.Down )
        {
            // While AccData holds a lock button, Down is ignored and not forwarded.
            if( AccData.getInstance().m_goLockBtn != null )
            {
                return;
            }

            if (m_bStageTouch && m_state != State.End && isTouchBounds(evt.Pos) )
            {
                m_vLastPos = evt.LocalPos;
                m_state = State.Drag;

                if (m_goBar != null)
                {
                    setEnabled(m_goBar, true);
                }
            }
        }
        else if (m_state == State.Drag)
        {
            if( evt.Type == TouchEvent.EventType.Up)
            {
                m_state = State.Stop;
            }
            else if (evt.Type == TouchEvent.EventType.Move)
            {
                // Move applies the local pointer delta to the content without clamping, so it can
                // be dragged past its limits; m_vLimitPos keeps the clamped target and m_bOutside
                // the overshoot for the revert in Stop. Example: vertical, limits 0 to 200,
                // content at 190, delta 30 gives 220, limit 200, outside true.
                Vector3 vLocalPos = m_goContain.GetComponent<Transform>().localPosition;

                float x = (evt.LocalPos.x - m_vLastPos.x);
                float y = (evt.LocalPos.y - m_vLastPos.y);

                if (m_dragType == DragType.Horizontal)
                {
                    vLocalPos.x += x;

                    m_vLimitPos = new Vector3(vLocalPos.x, vLocalPos.y, 0.0f);
                    m_vLimitPos = getLimitX( m_vLimitPos );

                }
                else if (m_dragType == DragType.Vertical)
                {
                    vLocalPos.y += y;

                    m_vLimitPos = new Vector3(vLocalPos.x, vLocalPos.y, 0.0f);
                    m_vLimitPos = getLimitY( m_vLimitPos );

                }
                else if (m_dragType == DragType.Free)
                {
                    vLocalPos.x += x;
                    vLocalPos.y += y;

                    m_vLimitPos = new Vector3(vLocalPos.x, vLocalPos.y, 0.0f);
                    m_vLimitPos = getLimitX( m_vLimitPos );
                    m_vLimitPos = getLimitY( m_vLimitPos );
                }

                m_bOutside = isOutside(vLocalPos);
                m_goContain.GetComponent<Transform>().localPosition = vLocalPos;
                m_vLastPos = evt.LocalPos;
            }
        }

        // With m_bStageTouch events are forwarded from this stage path, otherwise from
        // doTouchCallback, so only one of the two callbacks forwards an event inside the bounds.
        if( m_bStageTouch && isTouchBounds(evt.Pos) )
        {
            dispatchEvent(evt);
        }
    }

    /// <summary>
    /// コンテナ位置の設定
    /// </summary>
    public void setContainPos( Vector3 vContainPos )
    {
        // Places the content directly at the given position, then runs the same revert decision as
        // updateDrag's Stop branch once, moving it at most one m_fForce step; further easing comes
        // from Update while the state is Stop.
        if (m_dragType == DragType.Horizontal)
        {
            m_vLimitPos = new Vector3(vContainPos.x, vContainPos.y, 0.0f);
            m_vLimitPos = getLimitX(m_vLimitPos);

        }
        else if (m_dragType == DragType.Vertical)
        {
            m_vLimitPos = new Vector3(vContainPos.x, vContainPos.y, 0.0f);
            m_vLimitPos = getLimitY(m_vLimitPos);

        }
        else if (m_dragType == DragType.Free)
        {
            m_vLimitPos = new Vector3(vContainPos.x, vContainPos.y, 0.0f);
            m_vLimitPos = getLimitX(m_vLimitPos);
            m_vLimitPos = getLimitY(m_vLimitPos);
        }

        m_bOutside = isOutside(vContainPos);
        m_goContain.GetComponent<Transform>().localPosition = vContainPos;

        if (m_limitType != LimitType.Free)
        {
            if (m_bDragMap)
            {
                if (m_bOutside)
                {
                    doRevertPos();
                }
            }
            else if (m_bOutside)
            {
                doRevertPos();
            }
            else
            {
                if (!isScrollView())
                {
                    doRevertPos2();
                }
            }
        }
    }

    /// <summary>
    /// スクロールバーの更新
    /// </summary>
    protected void updateScrollBar()
    {
        Vector3 vLocalPos = m_goContain.GetComponent<Transform>().localPosition;
    
        // Maps the scroll offset onto the bar's travel. With bounds y 0 and height 100, content
        // 300 high and a bar 20 high, content at 100 gives -100/200 of 80 units, so the bar sits
        // 40 units down before its own offset; clamping keeps it between the top and 80 below.
        float y  = m_rcBounds.y - vLocalPos.y;
        float yy = m_rcSize.height - m_rcBounds.height;
        float yyy = m_rcBounds.height - m_rcBarSize.height;
        float height = (y / yy) * yyy;
         
        vLocalPos = m_goBar.GetComponent<Transform>().localPosition;

        vLocalPos.y = m_rcBounds.y + height - m_rcBarSize.y;
        vLocalPos.y = Mathf.Max(vLocalPos.y, m_rcBounds.y - yyy - m_rcBarSize.y );
        vLocalPos.y = Mathf.Min(vLocalPos.y, m_rcBounds.y - m_rcBarSize.y);
        
        m_goBar.GetComponent<Transform>().localPosition = vLocalPos;
    }

    /// <summary>
    /// タッチボタンへのコールバック
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="evt"></param>
    protected void doTouchCallback(GameObject sender, TouchEvent evt)
    {
        if (Input.touchCount > 1)
        {
            return;
        }

        if( evt.Type == TouchEvent.EventType.Down )
        {
            // This object's own Down starts a drag whatever m_bStageTouch is; the following Move
            // and Up come only through doStageTouchCallback.
            if (m_state != State.End && isTouchBounds(evt.Pos))
            {
                m_vLastPos = evt.LocalPos;
                m_state = State.Drag;

                if (m_goBar != null)
                {
                    setEnabled(m_goBar, true);
                }
            }
        }
        
        if( !m_bStageTouch && isTouchBounds(evt.Pos) )
        {
            dispatchEvent(evt);
        }
    }

    /// <summary>
    /// イベント通知
    /// </summary>
    protected void dispatchEvent(TouchEvent touchEvt)
    {
        ScrollEventListener[] arrListener = null;
        ScrollEventListener listener = null;

        int i = 0;
        int iNum = 0;

        // Walks from this transform up to the root and calls every ScrollEventListener whose event
        // type matches, passing the listener's own object as sender.
        for (Transform trans = GetComponent<Transform>(); trans != null; trans = trans.parent)
        {
            arrListener = trans.GetComponents<ScrollEventListener>();
            iNum = arrListener.Length;

            for (i = 0; i < iNum; i++)
            {
                listener = arrListener[i];

                if (listener.m_eventType == touchEvt.Type)
                {
                    listener.m_callback(listener.gameObject, touchEvt);
                }
            }
        }
    }

    /// <summary>
    /// スクロールビューかどうか
    /// </summary>
    protected bool isScrollView()
    {
        // Returns false when the content does not call for scrolling under m_limitType: with
        // Outside, content smaller than the bounds on a dragged axis; with Inside, content larger.
        // Example: Outside, vertical, content 50 high in 100-high bounds gives false, so
        // updateDrag eases it with doRevertPos2. LimitType.Free always gives true.
        if (m_limitType == LimitType.Outside)
        {
            if (m_dragType == DragType.Horizontal)
            {
                if (m_rcSize.width < m_rcBounds.width)
                {
                    return false;
                }
            }
            else if (m_dragType == DragType.Vertical)
            {
                if (m_rcSize.height < m_rcBounds.height)
                {
                    return false;
                }
            }
            else if (m_dragType == DragType.Free)
            {
                if (m_rcSize.width < m_rcBounds.width || m_rcSize.height < m_rcBounds.height)
                {
                    return false;
                }
            }
        }
        else if (m_limitType == LimitType.Inside)
        {
            if (m_dragType == DragType.Horizontal)
            {
                if (m_rcSize.width > m_rcBounds.width)
                {
                    return false;
                }
            }
            else if (m_dragType == DragType.Vertical)
            {
                if (m_rcSize.height > m_rcBounds.height)
                {
                    return false;
                }
            }
            else if (m_dragType == DragType.Free)
            {
                if (m_rcSize.width > m_rcBounds.width || m_rcSize.height > m_rcBounds.height)
                {
                    return false;
                }
            }
        }

        return true;
    }
}
