/*
 * Computes eased values from elapsed time t, start b, total change c and duration d, starting at b
 * and ending at or near b+c when t equals d. In variants accelerate from rest, Out variants
 * decelerate, InOut runs In then Out over the two halves, and OutIn runs Out to b+c/2 and then In
 * from there. Only Elastic and Back read jTransParams. d must be nonzero; float division by zero
 * gives infinity or NaN rather than throwing.
 */
using UnityEngine;


public class TweenEquations {
	/// <summary>
	/// Linear: t=1, b=0, c=10, d=4 gives 2.5.
	/// </summary>
	public static float easeNone(float t, float b, float c, float d, JSONObject jTransParams = null) {
		return c*t/d + b;
	}
	
	
	/// <summary>
	/// The assignment t/=d normalizes time to 0..1 before squaring; t=1, c=10, d=2 gives 10*0.25 =
	/// 2.5.
	/// </summary>
	public static float easeInQuad(float t, float b, float c, float d, JSONObject jTransParams = null) {
		return c*(t/=d)*t + b;
	}
	/// <summary>
	/// Mirror of easeInQuad: t=1, c=10, d=2 gives -10*0.5*(-1.5) = 7.5.
	/// </summary>
	public static float easeOutQuad(float t, float b, float c, float d, JSONObject jTransParams = null) {
		return -c *(t/=d)*(t-2) + b;
	}
	/// <summary>
	/// t/=d/2 maps time to 0..2. Below 1, the In curve covers the first c/2; otherwise --t shifts
	/// time to 0..1 for the Out half. For example, t=1.5, d=2, c=10 gives -5*(0.5*-1.5 - 1) = 8.75.
	/// </summary>
	public static float easeInOutQuad(float t, float b, float c, float d, JSONObject jTransParams = null) {
		if ((t/=d/2) < 1) return c/2*t*t + b;
		return -c/2 * ((--t)*(t-2) - 1) + b;
	}
	/// <summary>
	/// Time is doubled so each half spans the inner call's full d. For example, t=0.5, d=2, c=10
	/// calls easeOutQuad(1, 0, 5, 2) = 3.75, and the second half starts from b+c/2.
	/// </summary>
	public static float easeOutInQuad(float t, float b, float c, float d, JSONObject jTransParams = null) {
		if (t < d/2) return easeOutQuad (t*2, b, c/2, d, jTransParams);
		return easeInQuad((t*2)-d, b+c/2, c/2, d, jTransParams);
	}
	
	
	public static float easeInCubic(float t, float b, float c, float d, JSONObject jTransParams = null) {
		return c*(t/=d)*t*t + b;
	}
	/// <summary>
	/// t=t/d-1 maps time to -1..0, so the cube rises to 0 and the result reaches b+c at t=d.
	/// </summary>
	public static float easeOutCubic(float t, float b, float c, float d, JSONObject jTransParams = null) {
		return c*((t=t/d-1)*t*t + 1) + b;
	}
	public static float easeInOutCubic(float t, float b, float c, float d, JSONObject jTransParams = null) {
		if ((t/=d/2) < 1) return c/2*t*t*t + b;
		return c/2*((t-=2)*t*t + 2) + b;
	}
	public static float easeOutInCubic(float t, float b, float c, float d, JSONObject jTransParams = null) {
		if (t < d/2) return easeOutCubic (t*2, b, c/2, d, jTransParams);
		return easeInCubic((t*2)-d, b+c/2, c/2, d, jTransParams);
	}
	
	
	public static float easeInQuart(float t, float b, float c, float d, JSONObject jTransParams = null) {
		return c*(t/=d)*t*t*t + b;
	}
	public static float easeOutQuart(float t, float b, float c, float d, JSONObject jTransParams = null) {
		return -c * ((t=t/d-1)*t*t*t - 1) + b;
	}
	public static float easeInOutQuart(float t, float b, float c, float d, JSONObject jTransParams = null) {
		if ((t/=d/2) < 1) return c/2*t*t*t*t + b;
		return -c/2 * ((t-=2)*t*t*t - 2) + b;
	}
	public static float easeOutInQuart(float t, float b, float c, float d, JSONObject jTransParams = null) {
		if (t < d/2) return easeOutQuart (t*2, b, c/2, d, jTransParams);
		return easeInQuart((t*2)-d, b+c/2, c/2, d, jTransParams);
	}
	
	
	public static float easeInQuint(float t, float b, float c, float d, JSONObject jTransParams = null) {
		return c*(t/=d)*t*t*t*t + b;
	}
	public static float easeOutQuint(float t, float b, float c, float d, JSONObject jTransParams = null) {
		return c*((t=t/d-1)*t*t*t*t + 1) + b;
	}
	public static float easeInOutQuint(float t, float b, float c, float d, JSONObject jTransParams = null) {
		if ((t/=d/2) < 1) return c/2*t*t*t*t*t + b;
		return c/2*((t-=2)*t*t*t*t + 2) + b;
	}
	public static float easeOutInQuint(float t, float b, float c, float d, JSONObject jTransParams = null) {
		if (t < d/2) return easeOutQuint (t*2, b, c/2, d, jTransParams);
		return easeInQuint((t*2)-d, b+c/2, c/2, d, jTransParams);
	}
	
	
	public static float easeInSine(float t, float b, float c, float d, JSONObject jTransParams = null) {
		return -c * Mathf.Cos(t/d * (Mathf.PI/2)) + c + b;
	}
	public static float easeOutSine(float t, float b, float c, float d, JSONObject jTransParams = null) {
		return c * Mathf.Sin(t/d * (Mathf.PI/2)) + b;
	}
	public static float easeInOutSine(float t, float b, float c, float d, JSONObject jTransParams = null) {
		return -c/2 * (Mathf.Cos(Mathf.PI*t/d) - 1) + b;
	}
	public static float easeOutInSine(float t, float b, float c, float d, JSONObject jTransParams = null) {
		if (t < d/2) return easeOutSine (t*2, b, c/2, d, jTransParams);
		return easeInSine((t*2)-d, b+c/2, c/2, d, jTransParams);
	}
	
	
	/// <summary>
	/// t==0 returns exactly b. Subtracting c*0.001 offsets 2^-10 (about 0.000977), so values near
	/// the start stay close to b; at t=d the formula gives b+0.999c.
	/// </summary>
	public static float easeInExpo(float t, float b, float c, float d, JSONObject jTransParams = null) {
		return (t==0)? b : c * Mathf.Pow(2, 10 * (t/d - 1)) + b - c * 0.001f;
	}
	/// <summary>
	/// t==d returns exactly b+c; otherwise the 1.001 factor stretches the curve so it approaches c
	/// as 2^(-10t/d) shrinks toward 2^-10.
	/// </summary>
	public static float easeOutExpo(float t, float b, float c, float d, JSONObject jTransParams = null) {
		return (t==d)? b+c : c * 1.001f * (-Mathf.Pow(2, -10 * t/d) + 1) + b;
	}
	public static float easeInOutExpo(float t, float b, float c, float d, JSONObject jTransParams = null) {
		if (t==0) return b;
		if (t==d) return b+c;
		if ((t/=d/2) < 1) return c/2 * Mathf.Pow(2, 10 * (t - 1)) + b - c * 0.0005f;
		return c/2 * 1.0005f * (-Mathf.Pow(2, -10 * --t) + 2) + b;
	}
	public static float easeOutInExpo(float t, float b, float c, float d, JSONObject jTransParams = null) {
		if (t < d/2) return easeOutExpo (t*2, b, c/2, d, jTransParams);
		return easeInExpo((t*2)-d, b+c/2, c/2, d, jTransParams);
	}
	
	
	public static float easeInCirc(float t, float b, float c, float d, JSONObject jTransParams = null) {
		return -c * (Mathf.Sqrt(1 - (t/=d)*t) - 1) + b;
	}
	public static float easeOutCirc(float t, float b, float c, float d, JSONObject jTransParams = null) {
		return c * Mathf.Sqrt(1 - (t=t/d-1)*t) + b;
	}
	public static float easeInOutCirc(float t, float b, float c, float d, JSONObject jTransParams = null)  {
		if ((t/=d/2) < 1) return -c/2 * (Mathf.Sqrt(1 - t*t) - 1) + b;
		return c/2 * (Mathf.Sqrt(1 - (t-=2)*t) + 1) + b;
	}
	public static float easeOutInCirc(float t, float b, float c, float d, JSONObject jTransParams = null) {
		if (t < d/2) return easeOutCirc (t*2, b, c/2, d, jTransParams);
		return easeInCirc((t*2)-d, b+c/2, c/2, d, jTransParams);
	}
	
	
	/// <summary>
	/// After the t==0 guard, t becomes 0..1 and t==1 returns exactly b+c. Period defaults to 0.3d.
	/// With no amplitude, or one below |c|, a becomes c and the phase shift s is a quarter period;
	/// otherwise s comes from asin(c/a). The factor 2^(10(t-1)) grows the oscillation toward the
	/// end.
	/// </summary>
	public static float easeInElastic(float t, float b, float c, float d, JSONObject jTransParams = null) {
		if (t==0)
			{ return b; }
		if ((t=t/d)==1)
			{ return b+c; }
		float p = (jTransParams != null && jTransParams.ContainsKey("period"))? jTransParams.optFloat("period") : d*0.3f;
		float s;
		float a = (jTransParams != null && jTransParams.ContainsKey("amplitude"))? jTransParams.optFloat("amplitude") : 0;
		if ( a <= 0 || a < Mathf.Abs(c) ) { a = c; s = p/4; }
		else         { s = p/(2*Mathf.PI) * Mathf.Asin (c/a); }
		return -(a*Mathf.Pow(2,10*(t-=1)) * Mathf.Sin( (t*d-s)*(2*Mathf.PI)/p )) + b;
	}
	/// <summary>
	/// Same parameters as easeInElastic, but the oscillation decays with 2^(-10t) around b+c.
	/// </summary>
	public static float easeOutElastic(float t, float b, float c, float d, JSONObject jTransParams = null) {
		if (t==0)
			{ return b; }
		if ((t=t/d)==1)
			{ return b+c; }
		float p = (jTransParams != null && jTransParams.ContainsKey("period"))? jTransParams.optFloat("period") : d*0.3f;
		float s;
		float a = (jTransParams != null && jTransParams.ContainsKey("amplitude"))? jTransParams.optFloat("amplitude") : 0;
		if ( a <= 0 || a < Mathf.Abs(c) ) { a = c; s = p/4; }
		else         { s = p/(2*Mathf.PI) * Mathf.Asin (c/a); }
		return a*Mathf.Pow(2,-10*t) * Mathf.Sin( (t*d-s)*(2*Mathf.PI)/p ) + c + b;
	}
	/// <summary>
	/// Time maps to 0..2, and t==2 returns exactly b+c. The default period is 0.45d, and each half
	/// runs at half amplitude.
	/// </summary>
	public static float easeInOutElastic(float t, float b, float c, float d, JSONObject jTransParams = null) {
		if (t==0) return b;  if ((t/=d/2)==2) return b+c;
			float p = (jTransParams != null && jTransParams.ContainsKey("period"))? jTransParams.optFloat("period") : d*(0.3f*1.5f);
			float s;
			float a = (jTransParams != null && jTransParams.ContainsKey("amplitude"))? jTransParams.optFloat("amplitude") : 0;
			if ( a <= 0 || a < Mathf.Abs(c) ) { a = c; s = p/4; }
			else { s = p/(2*Mathf.PI) * Mathf.Asin (c/a); }
		if (t < 1) return -.5f*(a*Mathf.Pow(2,10*(t-=1)) * Mathf.Sin( (t*d-s)*(2*Mathf.PI)/p )) + b;
		return a*Mathf.Pow(2,-10*(t-=1)) * Mathf.Sin( (t*d-s)*(2*Mathf.PI)/p )*.5f + c + b;
	}
	public static float easeOutInElastic(float t, float b, float c, float d, JSONObject jTransParams = null) {
		if (t < d/2) return easeOutElastic (t*2, b, c/2, d, jTransParams);
		return easeInElastic((t*2)-d, b+c/2, c/2, d, jTransParams);
	}
	
	
	/// <summary>
	/// Overshoot s defaults to 1.70158 and first pulls the value below b. For example, t=1, c=10,
	/// d=2 gives 10*0.25*(2.70158*0.5 - 1.70158), about -0.877.
	/// </summary>
	public static float easeInBack(float t, float b, float c, float d, JSONObject jTransParams = null) {
		float s = (jTransParams != null && jTransParams.ContainsKey("overshoot"))? jTransParams.optFloat("overshoot") : 1.70158f;
		return c*(t/=d)*t*((s+1)*t - s) + b;
	}
	public static float easeOutBack(float t, float b, float c, float d, JSONObject jTransParams = null) {
		float s = (jTransParams != null && jTransParams.ContainsKey("overshoot"))? jTransParams.optFloat("overshoot") : 1.70158f;
		return c*((t=t/d-1)*t*((s+1)*t + s) + 1) + b;
	}
	/// <summary>
	/// s is scaled by 1.525 inside whichever branch runs, so the stronger overshoot is applied once
	/// per call.
	/// </summary>
	public static float easeInOutBack(float t, float b, float c, float d, JSONObject jTransParams = null) {
		float s = (jTransParams != null && jTransParams.ContainsKey("overshoot"))? jTransParams.optFloat("overshoot") : 1.70158f;
		if ((t/=d/2) < 1) return c/2*(t*t*(((s*=(1.525f))+1)*t - s)) + b;
		return c/2*((t-=2)*t*(((s*=(1.525f))+1)*t + s) + 2) + b;
	}
	public static float easeOutInBack(float t, float b, float c, float d, JSONObject jTransParams = null) {
		if (t < d/2) return easeOutBack (t*2, b, c/2, d, jTransParams);
		return easeInBack((t*2)-d, b+c/2, c/2, d, jTransParams);
	}
	
	
	/// <summary>
	/// Mirrors easeOutBounce in time: the value at t is c minus the Out value at d-t, so the
	/// bounces come first.
	/// </summary>
	public static float easeInBounce(float t, float b, float c, float d, JSONObject jTransParams = null) {
		return c - easeOutBounce (d-t, 0, c, d, null) + b;
	}
	/// <summary>
	/// Four parabolas over normalized time, split at 1/2.75, 2/2.75 and 2.5/2.75. Because 7.5625
	/// equals 2.75 squared, the first parabola reaches c at t/d = 1/2.75. The later ones dip to
	/// 0.75, 0.9375 and 0.984375 of c at their centers.
	/// </summary>
	public static float easeOutBounce(float t, float b, float c, float d, JSONObject jTransParams = null) {
		if ((t/=d) < (1/2.75f)) {
			return c*(7.5625f*t*t) + b;
		} else if (t < (2/2.75f)) {
			return c*(7.5625f*(t-=(1.5f/2.75f))*t + .75f) + b;
		} else if (t < (2.5f/2.75f)) {
			return c*(7.5625f*(t-=(2.25f/2.75f))*t + .9375f) + b;
		} else {
			return c*(7.5625f*(t-=(2.625f/2.75f))*t + .984375f) + b;
		}
	}
	/// <summary>
	/// The inner calls use b=0 and null params and are scaled by 0.5. The second half adds c*0.5,
	/// so it starts where the first half ends.
	/// </summary>
	public static float easeInOutBounce(float t, float b, float c, float d, JSONObject jTransParams = null) {
		if (t < d/2) return easeInBounce (t*2, 0, c, d, null) * .5f + b;
		return easeOutBounce (t*2-d, 0, c, d, null) * .5f + c*.5f + b;
	}
	/// <summary>
	/// Unlike easeInOutBounce, this passes b and c/2 straight through, like the other OutIn
	/// functions.
	/// </summary>
	public static float easeOutInBounce(float t, float b, float c, float d, JSONObject jTransParams = null) {
		if (t < d/2) return easeOutBounce (t*2, b, c/2, d, jTransParams);
		return easeInBounce((t*2)-d, b+c/2, c/2, d, jTransParams);
	}

}
