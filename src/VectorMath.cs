/*
 * Singleton helper for component-wise 3D vector arithmetic, dot and cross products, normalization,
 * a 2D rotation, and the angle between two vectors, with angles in degrees. normalize relies on
 * divideScalar's zero case, and angle builds on normalize and dotProduct, so changes in those
 * methods carry through.
 */
using UnityEngine;

public class VectorMath
{
    /// <summary>
    /// Created on first use; constructing one directly also replaces the shared instance.
    /// </summary>
    private static VectorMath s_oInstance = null;
    public static VectorMath getInstance()
    {
        if(s_oInstance == null)
        {
            s_oInstance = new VectorMath();
        }
        return s_oInstance;
    }

    public VectorMath()
    {
        s_oInstance = this;
    }

    /**
     * DotProduct
     * <A,B> = Ax*Bx + Ay*By + Az*Bz
     */
    public float dotProduct(Vector3 vA,Vector3 vB)
    {
        return (vA.x * vB.x + vA.y * vB.y + vA.z * vB.z);
    }
    /**
     * Mul Scalar
     */
    public Vector3 mulScalar(Vector3 v,float scalar)
    {
        return new Vector3(v.x*scalar,v.y*scalar,v.z*scalar);
    }
    /**
     * Divide 
     */
    public Vector3 divide(Vector3 vA,Vector3 vB)
    {
        // Plain float division per component; a zero component gives infinity or NaN.
        return new Vector3(vA.x/vB.x,vA.y/vB.y,vA.z/vB.z);
    }

    /**
     * DivideSclar
     */
    public Vector3 divideScalar(Vector3 v,float scalar)
    {
        // Dividing by zero returns an unchanged copy, so normalize leaves a zero vector at zero.
        if(scalar == 0)
        {
            return new Vector3(v.x,v.y,v.z);
        }
        return new Vector3(v.x/scalar,v.y/scalar,v.z/scalar);
    }
    /**
     * Minus
     */
    public Vector3 minus(Vector3 vA,Vector3 vB)
    {
        return new Vector3(vA.x-vB.x,vA.y-vB.y,vA.z-vB.z);
    }
    /**
     * Add
     */
    public Vector3 add(Vector3 vA,Vector3 vB)
    {
        return new Vector3(vA.x+vB.x,vA.y+vB.y,vA.z+vB.z);
    }
    
    /**
     * Normalize
     */
    public Vector3 normalize(Vector3 v)
    {
        float fMag = magnitude(v);
        return divideScalar(v,fMag);
    }
    /**
     * Magnitude
     */
    public float magnitude(Vector3 v)
    {
        return Mathf.Sqrt(v.x*v.x+v.y*v.y+v.z*v.z);
    }
    /**
     * CrossProduct
     */
    public Vector3 crossProduct(Vector3 vA,Vector3 vB)
    {
        // The middle term equals Az*Bx - Ax*Bz, the usual y component of the cross product.
        return new Vector3(vA.y*vB.z-vA.z*vB.y,
                           -vA.x*vB.z+vA.z*vB.x,
                           vA.x*vB.y-vA.y*vB.x);
    }
    /**
     * Roate 
     */
    public Vector3 rotate(Vector3 v,float fAngle)
    {
        // Rotates counter-clockwise in the XY plane by fAngle degrees and sets z to 0; (1,0,0)
        // rotated by 90 gives about (0,1,0).
        return new Vector3(v.x*Mathf.Cos(fAngle*m_fDegToRad)-v.y*Mathf.Sin(fAngle*m_fDegToRad),
                           v.x*Mathf.Sin(fAngle*m_fDegToRad)+v.y*Mathf.Cos(fAngle*m_fDegToRad),
                           0);
    }
    /**
     * Angle -> Angle = acos(cos) / (PI/180)
     */
    public float angle(Vector3 vA,Vector3 vB)
    {
        Vector3 normA = normalize(vA);
        Vector3 normB = normalize(vB);
        // The result lies between 0 and 180 degrees; a zero vector normalizes to zero, so the dot
        // is 0 and the angle comes out as 90.
        return Mathf.Acos(dotProduct(normA,normB))/m_fDegToRad;
    }

    /// <summary>
    /// Field initializers run before the constructor, so the factor is set before any method is
    /// called.
    /// </summary>
    private float m_fDegToRad = Mathf.Deg2Rad; // PI/180
}
