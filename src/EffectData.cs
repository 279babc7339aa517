/*
 * A MonoBehaviour that stores a release shape and a placement shape, each Line, Arc or Circle and
 * both defaulting to Line; Start and Update are empty.
 */
using UnityEngine;

public class EffectData : MonoBehaviour
{
    public ReleaseType m_releaseType = ReleaseType.Line;
    public PlaceType m_placeType = PlaceType.Line;

    public enum ReleaseType
    {
        Line, 
        Arc, 
        Circle, 
    }

    public enum PlaceType
    {
        Line, 
        Arc, 
        Circle, 
    }

	void Start ()
    {
	
	}

	void Update ()
    {
	
	}
}
