using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One tween on its object, set up by chained calls:
/// AddComponent&lt;TweenNode&gt;().addParams(...).setDelay(...).setDuration(...).addEndCallback(...).
/// The from values hold during the delay. At the end the callback runs once with the object and the
/// node destroys itself; a node destroyed earlier (clearComponent) stops without calling back.
/// </summary>
public class TweenNode : MonoBehaviour
{
	public delegate void doTweenCallback(GameObject gameObject);

	// Same signature as the TweenEquations functions.
	public delegate float doTransition(float t, float b, float c, float d, JSONObject jTransParams);

	protected class TweenParam
	{
		public string m_strProp;
		public float m_fFrom;
		public float m_fTo;
	}

	private List<TweenParam> m_listParam = new List<TweenParam>();
	private doTweenCallback m_callback;
	private doTransition m_transition = TweenEquations.easeNone;

	// With no duration the node ends right after its delay, so setDelay alone works as a timer.
	private float m_fDuration = 0;
	private float m_fDelay = 0;
	private float m_fElapseTime = 0;
	private bool m_bEnd = false;

	/// <summary>
	/// prop: posX, posY (localPosition), scaleX, scaleY (localScale), alpha (material colour),
	/// rotateZ, rotateY (degrees).
	/// </summary>
	public TweenNode addParams(string strProp, float fFrom, float fTo)
	{
		TweenParam param = new TweenParam();
		param.m_strProp = strProp;
		param.m_fFrom = fFrom;
		param.m_fTo = fTo;
		m_listParam.Add(param);
		return this;
	}

	public TweenNode setDuration(float fDuration)
	{
		m_fDuration = fDuration;
		return this;
	}

	public TweenNode setDelay(float fDelay)
	{
		m_fDelay = fDelay;
		return this;
	}

	public TweenNode setTransition(doTransition transition)
	{
		m_transition = transition;
		return this;
	}

	public TweenNode addEndCallback(doTweenCallback callback)
	{
		m_callback += callback;
		return this;
	}

	void Update()
	{
		if (m_bEnd)
		{
			return;
		}

		m_fElapseTime += Time.deltaTime;
		float fTime = m_fElapseTime - m_fDelay;
		if (fTime < 0)
		{
			fTime = 0;
		}

		int i = 0;
		int iNum = m_listParam.Count;
		TweenParam param = null;

		if (m_fElapseTime >= m_fDelay + m_fDuration)
		{
			// 終了: to の値で止めてから通知
			for (i = 0; i < iNum; i++)
			{
				param = m_listParam[i];
				applyValue(param.m_strProp, param.m_fTo);
			}

			m_bEnd = true;
			if (m_callback != null)
			{
				m_callback(gameObject);
			}
			Destroy(this);
			return;
		}

		for (i = 0; i < iNum; i++)
		{
			param = m_listParam[i];
			applyValue(param.m_strProp, m_transition(fTime, param.m_fFrom, param.m_fTo - param.m_fFrom, m_fDuration, null));
		}
	}

	protected void applyValue(string strProp, float fValue)
	{
		Transform trans = GetComponent<Transform>();
		Vector3 v3;

		if (strProp == "posX")
		{
			v3 = trans.localPosition;
			v3.x = fValue;
			trans.localPosition = v3;
		}
		else if (strProp == "posY")
		{
			v3 = trans.localPosition;
			v3.y = fValue;
			trans.localPosition = v3;
		}
		else if (strProp == "scaleX")
		{
			v3 = trans.localScale;
			v3.x = fValue;
			trans.localScale = v3;
		}
		else if (strProp == "scaleY")
		{
			v3 = trans.localScale;
			v3.y = fValue;
			trans.localScale = v3;
		}
		else if (strProp == "rotateZ")
		{
			trans.localRotation = Quaternion.AngleAxis(fValue, Vector3.forward);
		}
		else if (strProp == "rotateY")
		{
			trans.localRotation = Quaternion.AngleAxis(fValue, new Vector3(0f, 1f, 0f));
		}
		else if (strProp == "alpha")
		{
			setAlpha(fValue);
		}
	}

	/// <summary>
	/// Same renderers as GeneralManager.setColor (text meshes skipped); only the alpha changes.
	/// </summary>
	protected void setAlpha(float fAlpha)
	{
		Renderer[] arrRenderer = gameObject.GetComponentsInChildren<Renderer>();
		Color c;
		foreach (Renderer render in arrRenderer)
		{
			if (render.GetComponent<TextMesh>() != null)
			{
				continue;
			}
			if (!render.material.HasProperty("_Color"))
			{
				continue;
			}
			c = render.material.GetColor("_Color");
			c.a = fAlpha;
			render.material.SetColor("_Color", c);
		}
	}
}
