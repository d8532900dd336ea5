/*
 * Bobs an object along its own forward axis in a sine wave around its starting local position,
 * optionally giving it a random heading and slight tilt first.
 */
using UnityEngine;

public class sinusMove : MonoBehaviour
{
    Vector3 startpos;

    public float freaquancy;
    public float magnitude;
    public float offset;
    public bool  randomizer;
    public bool  sinuser;

    void Start()
    {
        startpos = transform.localPosition;

        if (randomizer)
        {
            Vector3 eulerAngles = transform.eulerAngles;

            // The integer overload is used, so yaw is a whole degree 0..359 and tilts -10..9.
            eulerAngles.y = Random.Range(0, 360);
            eulerAngles.x = Random.Range(-10, 10);
            eulerAngles.z = Random.Range(-10, 10);

            transform.eulerAngles = eulerAngles;
        }
    }

    void Update()
    {
        if (sinuser)transform.localPosition = startpos + transform.forward * Mathf.Sin(Time.time * freaquancy + offset) * magnitude;
    }
}
