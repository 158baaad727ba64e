/*
 * A vertical parallax sky. Whenever the main camera's y changes, each layer's local y is set to a
 * fraction of it: layer0 at y/3, layer2 at y/2, and layer1 at y/1.03, which also grows 1% per
 * unit. Example: camera y=30 puts the layers at 10, 15 and about 29.1, with layer1 scaled to 1.3.
 */
using UnityEngine;

public class Sky : MonoBehaviour
{
    public Transform layer0;
    public Transform layer1;
    public Transform layer2;

    private float oldCameraY;

    void Start()
    {
    }
    
    void Update()
    {
        // Layers are recalculated only when the camera's y differs from the last value seen.
        if(oldCameraY != Camera.main.transform.position.y)
        {
            var position = Camera.main.transform.position;
            oldCameraY = position.y;

            layer0.transform.localPosition = new Vector3(layer0.transform.localPosition.x, position.y / 3f, layer0.transform.localPosition.z);
            layer1.transform.localPosition = new Vector3(layer1.transform.localPosition.x, position.y / 1.03f, layer1.transform.localPosition.z);
            layer1.transform.localScale = new Vector3(1f + position.y / 100f, 1f + position.y / 100f, 1f);
            layer2.transform.localPosition = new Vector3(layer2.transform.localPosition.x, position.y / 2f, layer2.transform.localPosition.z);
        }
    }
}
