/*
 * Lays out a LineRenderer as a wandering line from a start to an end point at height 1, with about
 * one point per world unit. Perlin noise pushes each point sideways; early points follow the
 * previous segment while later ones bend ever harder toward the end, so the line wanders and then
 * converges.
 */
using UnityEngine;

public class StrangeTrailBehaviour : MonoBehaviour
{
    [SerializeField] LineRenderer _lineRenderer;
    void Start()
    {
        CreatePoints(new Vector3(0, 1, 1), new Vector3(0, 1, 29));
    }

    public void CreatePoints(Vector3 start, Vector3 end)
    {
        // A random noise offset gives a different shape on each call.
        float offset = Random.Range(0f, 1000f);

        start.y = 1;
        end.y = 1;

        float maxDis = (end - start).magnitude;
        // Truncated length, so Start's 28-unit span yields 28 points.
        int pointCount = (int)maxDis;

        _lineRenderer.positionCount = pointCount;
        _lineRenderer.SetPosition(0, start);
        _lineRenderer.SetPosition(pointCount - 1, end);

        float noiseScale = 100;
        float offsetFactor = 1;

        for (int i = 1; i < pointCount - 1; i++)
        {
            float perlinValue = Mathf.PerlinNoise1D(i / maxDis * noiseScale + offset);
            perlinValue = Mathf.Lerp(-1, 1, perlinValue);

            Vector3 newPos = _lineRenderer.GetPosition(i - 1);

            if (i != 1)
            {
                //COMPLEX ON OTHER POINT
                Vector3 lastOffsetDir = newPos - _lineRenderer.GetPosition(i - 2);
                lastOffsetDir.y = 0;
                Vector3 lastOffSetFacing = new Vector3(-lastOffsetDir.z, 0, lastOffsetDir.x);

                Vector3 endPointDir = end - newPos;
                endPointDir.Normalize();
                Vector3 FacingEndPoint = new Vector3(-endPointDir.z, 0, endPointDir.x);

                // Squared progress: at i 14 of 28 this is 0.25, so direction and sideways offset
                // lean mostly on the previous segment until near the end.
                float DistLerper = i / maxDis;
                DistLerper = Mathf.Pow(DistLerper, 2);

                newPos += Vector3.Lerp(lastOffsetDir, endPointDir, DistLerper);
                Vector3 newFacingLerpBetweenComplexAndSimpleDirectionMulitply = Vector3.Lerp(lastOffSetFacing, FacingEndPoint, DistLerper);

                float fadedPerlinValue = Mathf.Lerp(perlinValue, 0, DistLerper);

                newPos += newFacingLerpBetweenComplexAndSimpleDirectionMulitply * fadedPerlinValue * 2;
            }
            else
            {
                // The first interior point steps one unit straight toward the end, then is offset
                // sideways by noise.
                newPos += (end - start).normalized;

                //SIMPLE VARIANT
                Vector3 dir = (end - start);
                dir.Normalize();
                Vector3 Facing = new Vector3(-dir.z, 0, dir.x);

                newPos += Facing * offsetFactor * perlinValue;
            }

            _lineRenderer.SetPosition(i, newPos);
        }
    }


}
