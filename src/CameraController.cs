/*
 * Eases this object each LateUpdate toward a point supplied through SetLerpTarget.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] private Camera _camera;

    [SerializeField] private float _movementLerpSpeed = 5f;

    private Vector3 _lerpTarget;

    public Camera Camera => _camera;

    public void SetLerpTarget(Vector3 target)
    {
        _lerpTarget = target;
    }

    private void LateUpdate()
    {
        // Moves speed times deltaTime of the remaining gap, so 5 × 0.02 s closes 10% per frame.
        transform.position = Vector3.Lerp(transform.position, _lerpTarget, _movementLerpSpeed * Time.deltaTime);
    }
}
