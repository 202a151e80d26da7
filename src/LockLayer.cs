using UnityEngine;

/// <summary>
/// Take a game object and enduring that layer set is the same that the layer name specified
/// </summary>
public class LockLayer : MonoBehaviour
{
    public string _layerName = "Pickable";
    private int _layer = 0;
    private void Start()
    {
        // Gives -1 when no layer has this name.
        _layer = LayerMask.NameToLayer(_layerName);
    }

    private void Update()
    {
        // Runs every frame, undoing any layer change made elsewhere.
        if (gameObject.layer != _layer)
        {
            gameObject.layer = _layer;
        }
    }
}
