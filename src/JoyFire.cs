/*
 * Marks an upgrade spot. Holding E while any collider stays in its trigger opens the upgrade UI
 * once. After the upgrade, GameManager calls FindNewPlace, which re-arms the spot and moves it to
 * a random point 20 to 30 units away by default, with a trail drawn between the old and new
 * positions. Enemies read its avoid settings to flee from it.
 */
using UnityEngine;

public class JoyFire : MonoBehaviour
{
    [SerializeField] private float _enemyAvoidRange = 5f;
    [SerializeField] private float _enemyAvoidForce = 50f;
    [SerializeField] private float _enemyAvoidSpeed = 10f;
    [SerializeField] private StrangeTrailBehaviour _strangeTrailBehaviour;
    [SerializeField] private float _newSpawnMinRange = 20f;
    [SerializeField] private float _newSpawnMaxRange = 30f;
    private bool _isUpgradeScreenActivated;

    public float EnemyAvoidRange => _enemyAvoidRange;
    public float EnemyAvoidForce => _enemyAvoidForce;
    public float EnemyAvoidSpeed => _enemyAvoidSpeed;

    internal void FindNewPlace()
    {
        _isUpgradeScreenActivated = false;
        var range = UnityEngine.Random.Range(_newSpawnMinRange, _newSpawnMaxRange);
        var rads = UnityEngine.Random.Range(0f, 1f) * Mathf.PI * 2;
        var direction = new Vector2(Mathf.Cos(rads), Mathf.Sin(rads));
        var currentPos = transform.position;
        var newPos = currentPos + new Vector3(direction.x, 0f, direction.y) * range;
        _strangeTrailBehaviour.CreatePoints(currentPos, newPos);
        transform.position = newPos;
    }

    private void OnTriggerStay(Collider other)
    {
        if(Input.GetKey(KeyCode.E))
        {
            // The flag keeps OnTriggerStay, which runs every physics step, from reopening the UI
            // while E is held.
            if (_isUpgradeScreenActivated)
            {
                return;
            }
            _isUpgradeScreenActivated = true;
            GameManager.Instance.TriggerUpgradeUi();
        }
    }
}
