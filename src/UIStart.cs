/*
 * Runs the title screen intro: five background pieces and then the logo fade in one after another
 * while sliding 20 units into place, after which the start button blinks without end.
 * m_effectState drives a chain in which the end callback of each piece's tween calls updateEffect,
 * which starts the next piece. A touch before the chain reaches End jumps every piece to its final
 * look, and a touch after that asks GameStart to check the login.
 */
using UnityEngine;

public class UIStart : MonoBehaviour
{
    public GameObject m_goStartBtn;
    public GameObject m_goStartBG1;
    public GameObject m_goStartBG2;
    public GameObject m_goStartBG3;
    public GameObject m_goStartBG4;
    public GameObject m_goStartBG5;
    public GameObject m_goLogo;
    public GameObject m_goVerText;

    GameStart m_gameStart;
    public enum EffectState
    {
        StartBG1,
        StartBG2,
        StartBG3,
        StartBG4,
        StartBG5,
        Logo,
        End
    }
    public EffectState m_effectState;

    private void Start()
    {
        // The GameStart on GameConfig's Stage object is fetched once here and used on a later
        // touch.
        m_gameStart = GameConfig.getInstance().Stage.GetComponent<GameStart>();
        gameObject.AddComponent<TouchEventListener>().setEventType( TouchEvent.EventType.Click ).addCallback( doTouchCallback );

        // Pieces are first put at their final x and y with z 10, and each is moved to its own z,
        // from -1 to -7, when its turn comes.
        m_goStartBG1.GetComponent<Transform>().localPosition = new Vector3( -53f, -12f, 10f );
        m_goStartBG2.GetComponent<Transform>().localPosition = new Vector3( 80f, 583f, 10f );
        m_goStartBG3.GetComponent<Transform>().localPosition = new Vector3( -137f, -224f, 10f );
        m_goStartBG4.GetComponent<Transform>().localPosition = new Vector3( 226f, -320f, 10f );
        m_goStartBG5.GetComponent<Transform>().localPosition = new Vector3( 102f, -149f, 10f );
        m_goLogo.GetComponent<Transform>().localPosition = new Vector3( 32f, -637f, 10f );
        m_goStartBtn.GetComponent<Transform>().localPosition = new Vector3( 198f, -867f, 10f );
        m_goVerText.GetComponent<TextMesh>().text = "Ver " + GameConfig.getInstance().m_strShowVersion;
        // The chain starts from whatever m_effectState holds, so the default StartBG1 plays the
        // whole intro while End goes straight to the blinking button.
        updateEffect();
    }



    protected void skipEffect()
    {
        // Setting End first makes any later touch go to login.
        m_effectState = EffectState.End;
        // TweenNodes on this object and on every piece are cleared, so no piece tween calls back
        // into updateEffect.
        GeneralManager.getInstance().clearComponent( gameObject, typeof(TweenNode) );

        // Alpha 1 on white is the look that each intro tween ends on.
        GeneralManager.getInstance().setColor( m_goStartBG1, 1f, 1f, 1f, 1f );
        GeneralManager.getInstance().setColor( m_goStartBG2, 1f, 1f, 1f, 1f );
        GeneralManager.getInstance().setColor( m_goStartBG3, 1f, 1f, 1f, 1f );
        GeneralManager.getInstance().setColor( m_goStartBG4, 1f, 1f, 1f, 1f );
        GeneralManager.getInstance().setColor( m_goStartBG5, 1f, 1f, 1f, 1f );
        GeneralManager.getInstance().setColor( m_goLogo, 1f, 1f, 1f, 1f );
        
        // These positions and z layers match the end values of the tweens in updateEffect.
        m_goStartBG1.GetComponent<Transform>().localPosition = new Vector3( -53f, -12f, -1f );
        m_goStartBG2.GetComponent<Transform>().localPosition = new Vector3( 80f, 583f, -2f );
        m_goStartBG3.GetComponent<Transform>().localPosition = new Vector3( -137f, -224f, -3f );
        m_goStartBG4.GetComponent<Transform>().localPosition = new Vector3( 226f, -320f, -4f );
        m_goStartBG5.GetComponent<Transform>().localPosition = new Vector3( 102f, -149f, -5f);
        m_goLogo.GetComponent<Transform>().localPosition = new Vector3( 32f, -637f, -6f );
        m_goStartBtn.GetComponent<Transform>().localPosition = new Vector3( 198f, -867f, -7f );
        showStartBtn();


    }

    /// <summary>
    /// Each branch moves m_effectState forward before starting its tween, so that tween's callback
    /// lands in the next branch: StartBG1 animates BG1 and sets StartBG2, and its callback then
    /// animates BG2.
    /// </summary>
    protected void updateEffect()
    {
        if( m_effectState == EffectState.StartBG1 )
        {
            m_effectState = EffectState.StartBG2;
            // BG1 starts 20 units above its rest y of -12 and fully transparent, and the tween
            // brings it down to -12 while fading it in over half a second.
            m_goStartBG1.GetComponent<Transform>().localPosition = new Vector3( -53f, 8f, -1f );
            GeneralManager.getInstance().setColor( m_goStartBG1, 1f, 1f, 1f, 0f );
            m_goStartBG1.AddComponent<TweenNode>()
                .addParams( "alpha", 0f, 1f )
                .addParams( "posY", 8f, -12f )
                .setDuration( 0.5f )
                .addEndCallback( doTweenCallback );
        }
        else if( m_effectState == EffectState.StartBG2 )
        {
            m_effectState = EffectState.StartBG3;
            m_goStartBG2.GetComponent<Transform>().localPosition = new Vector3( 80f, 603f, -2f );
            GeneralManager.getInstance().setColor( m_goStartBG2, 1f, 1f, 1f, 0f );
            m_goStartBG2.AddComponent<TweenNode>()
                .addParams( "alpha", 0f, 1f )
                .addParams( "posY", 603f, 583f )
                .setDuration( 0.5f )
                .addEndCallback( doTweenCallback );
        }
        else if( m_effectState == EffectState.StartBG3 )
        {
            m_effectState = EffectState.StartBG4;
            m_goStartBG3.GetComponent<Transform>().localPosition = new Vector3( -137f, -204f, -3f );
            GeneralManager.getInstance().setColor( m_goStartBG3, 1f, 1f, 1f, 0f );
            m_goStartBG3.AddComponent<TweenNode>()
                .addParams( "alpha", 0f, 1f )
                .addParams( "posY", -204f, -224f )
                .setDuration( 0.5f )
                .addEndCallback( doTweenCallback );
        }
        else if( m_effectState == EffectState.StartBG4 )
        {
            m_effectState = EffectState.StartBG5;
            m_goStartBG4.GetComponent<Transform>().localPosition = new Vector3( 226f, -300f, -4f );
            GeneralManager.getInstance().setColor( m_goStartBG4, 1f, 1f, 1f, 0f );
            m_goStartBG4.AddComponent<TweenNode>()
                .addParams( "alpha", 0f, 1f )
                .addParams( "posY", -300f, -320f )
                .setDuration( 0.5f )
                .addEndCallback( doTweenCallback );
        }
        else if (m_effectState == EffectState.StartBG5)
        {
            m_effectState = EffectState.Logo;
            m_goStartBG5.GetComponent<Transform>().localPosition = new Vector3(102f, -129f, -5f);
            GeneralManager.getInstance().setColor(m_goStartBG5, 1f, 1f, 1f, 0f);
            m_goStartBG5.AddComponent<TweenNode>()
                .addParams("alpha", 0f, 1f)
                .addParams("posY", -129f, -149f)
                .setDuration(0.5f)
                .addEndCallback(doTweenCallback);
        }
        else if( m_effectState == EffectState.Logo )
        {
            // Setting End here means the logo tween's callback reaches the End branch and shows
            // the button.
            m_effectState = EffectState.End;
            // The logo alone starts below its rest y and rises 20 units to -637.
            m_goLogo.GetComponent<Transform>().localPosition = new Vector3( 32f, -657f, -6f );
            GeneralManager.getInstance().setColor( m_goLogo, 1f, 1f, 1f, 0f );
            m_goLogo.AddComponent<TweenNode>()
                .addParams( "alpha", 0f, 1f )
                .addParams( "posY", -657f, -637f )
                .setDuration( 0.5f )
                .addEndCallback( doTweenCallback );
        }
        else if( m_effectState == EffectState.End )
        {
            // Reached from the logo tween's callback, or from Start when the state is already End.
            showStartBtn();
        }
    }

    protected void showStartBtn()
    {
        // The button blinks by first fading out from full alpha.
        m_goStartBtn.GetComponent<Transform>().localPosition = new Vector3( 198f, -867f, -7f );
        updateStartBtn( false );
    }

    protected void updateStartBtn( bool bVisible )
    {
        // Each call fades one way over one second, and its end callback calls again with the flag
        // flipped, so alpha runs 1 to 0 to 1 with a new TweenNode added each cycle.
        m_goStartBtn.AddComponent<TweenNode>()
            .addParams( "alpha", bVisible ? 0f : 1f, bVisible ? 1f : 0f )
            .setDuration( 1f )
            .addEndCallback( ( GameObject goTween ) =>
            {
                updateStartBtn( !bVisible );
            } );
    }

    /// <summary>
    /// The finished object is ignored, and the state alone decides what runs next.
    /// </summary>
    protected void doTweenCallback( GameObject gameObject )
    {
        updateEffect();
    }

    protected void doTouchCallback( GameObject sender, TouchEvent evt )
    {
        // While the intro runs, the first touch only skips it, so a second touch is needed for
        // login.
        if( m_effectState != EffectState.End )
        {
            skipEffect();
        }
        else
        {
            m_gameStart.chkLogin();
        }
    }
}
