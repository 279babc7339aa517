using UnityEngine;

[AddComponentMenu("Effects/SetRenderQueue")]
// This lets you specify a render order.
[RequireComponent(typeof(Renderer))]
public class SetRenderQueue : MonoBehaviour {
  // Render queue for the renderer's shared material.
  public int queue = (int)UnityEngine.Rendering.RenderQueue.Transparent + 10;

  // Render queues for the materials on the renderer, in order.
  public int[] queues;

  protected void Start() {
    // Does nothing unless queues is assigned, so queue alone is never applied.
    if (!GetComponent<Renderer>() || !GetComponent<Renderer>().sharedMaterial ||
        queues == null) {
      return;
    }
    GetComponent<Renderer>().sharedMaterial.renderQueue = queue;
    // Indexing sharedMaterials edits shared assets, so every renderer using those materials is
    // affected.
    for (int i = 0; i < queues.Length && i < GetComponent<Renderer>().sharedMaterials.Length; i++) {
      GetComponent<Renderer>().sharedMaterials[i].renderQueue = queues[i];
    }
  }
}
