/*
 * Each frame, sets a dither threshold that rises with distance from the main camera, plus a texel
 * size, on the material of every child renderer.
 */
using UnityEngine;

public class DitherByCameraDistance : MonoBehaviour
{
    public float MinDistance;
    public float MaxDistance;
    public float DitherSize;
    // Update is called once per frame
    void Update()
    {
        float distance = (Camera.main.transform.position - transform.position).magnitude;
        // Not clamped: distance 500 with Min 0 and Max 1 gives 0.5, and past 1000 the threshold
        // exceeds MaxDistance.
        float threshold = MinDistance + distance * (MaxDistance - MinDistance) / 1000f;
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        foreach (var rend in renderers)
        {
            rend.material.SetFloat("_DitherThreshold", threshold);
            rend.material.SetFloat("_DitherTexelSize", DitherSize);
        }
    }
}
