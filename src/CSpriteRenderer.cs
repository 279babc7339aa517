/*
 * Gives the object a textured quad when it starts, in edit mode as well as play mode: it adds a
 * MeshFilter and MeshRenderer if they are missing, assigns the Resources mesh "Planes/PlaneTL",
 * and builds a new Transparent/Diffuse material showing m_tex2D.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CSpriteRenderer : MonoBehaviour {
	
	// Use this for initialization
	void Start ()
    {
        initSprite();
	}

    public Texture2D m_tex2D;
	
	// Update is called once per frame
	void Update () {
	
	}

    protected void initSprite()
    {
        MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
        MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();

        if( meshFilter == null )
        {
            meshFilter = gameObject.AddComponent<MeshFilter>(); 
        }

        if( meshRenderer == null )
        {
            meshRenderer = gameObject.AddComponent<MeshRenderer>();
        }

        var mesh = (Mesh)Resources.Load("Planes/PlaneTL", typeof(Mesh));
        meshFilter.mesh = mesh;

        var shader = Shader.Find("Transparent/Diffuse");
        var material = new Material(shader);
        material.mainTexture = m_tex2D;
        // m_tex2D must be assigned before Start runs, since its pixel width and height become the
        // object's local scale.
        gameObject.GetComponent<Transform>().localScale = new Vector3(m_tex2D.width, m_tex2D.height, 1.0f);
        meshRenderer.material = material;
    }
}
