/*
 * Moves a physics-driven enemy toward the player each physics step, or away from the player once
 * the player is dead. While the player lives, it is also pushed out of the JoyFire object's avoid
 * range. Both behaviours add a force capped at a maximum and turn the body toward its direction of
 * travel. Bullet damage lowers its health; when health drops below zero, the enemy reports to
 * GameManager, which frees a spawn slot, and then destroys itself. Init must supply the player
 * before the first FixedUpdate, because Steer reads it.
 */
using UnityEngine;

public class EnemyBehaviour : MonoBehaviour
{
    public class Dependency
    {
        public PlayerController PlayerController;
    }

    [SerializeField] private float _health = 100f;
    [SerializeField] private Rigidbody _rigidbody;
    [SerializeField] private float _steerSpeed;
    [SerializeField] private float _steerForce;

    private Dependency _dep;

    public void Init(Dependency dep)
    {
        _dep = dep;
    }

    /// <summary>
    /// Subtracts the damage and triggers death only once health falls below zero.
    /// </summary>
    public void TakeDamage(BulletBehaviour bulletBehaviour, PlayerController parent, float damage)
    {
        _health -= damage;
        if (_health < 0)
        {
            PlayDead();
        }
    }

    private void PlayDead()
    {
        GameManager.Instance.OnEnemyDied(this);
        Destroy(gameObject);
    }

    private void Start()
    {
    }

    private void FixedUpdate()
    {
        if (!GameManager.Instance.PlayerController.IsDead)
        {
            Steer(1f);
            Avoid();
        }
        else
        {
            Steer(-1f);
        }
        
        void Steer(float mult)
        {
            var playerPos = _dep.PlayerController.transform.position;
            var enemyPos = _rigidbody.position;
            var towards = mult * (playerPos - enemyPos);
            var desiredVelocity = towards.normalized;
            var currentVelocity = _rigidbody.velocity;
                
            // Steering force is desired velocity minus current velocity, capped at _steerForce:
            // desired (0,0,5) and current (0,0,2) give (0,0,3), which a cap of 2 shortens to
            // (0,0,2).
            var steerForce = desiredVelocity * _steerSpeed - currentVelocity;
            steerForce = Mathf.Min(steerForce.magnitude, _steerForce) * steerForce.normalized;

            _rigidbody.AddForce(steerForce);

            // Turning is skipped below a speed of about 0.32 (0.1 squared), so a near-stationary
            // enemy keeps its heading; 5 * fixedDeltaTime at a 0.02 step closes 10% of the angle
            // per step.
            if (currentVelocity.sqrMagnitude > .1f)
            {
                var rotateTo = Quaternion.LookRotation(currentVelocity, Vector3.up);
                var currentRotation = _rigidbody.rotation;
                currentRotation = Quaternion.Lerp(currentRotation, rotateTo, 5f * Time.fixedDeltaTime);
                _rigidbody.MoveRotation(currentRotation);
            }
        }
        
        void Avoid()
        {
            var joyFire = GameManager.Instance.JoyFire;
            // Distances are compared squared to avoid a square root.
            var sqrAvoidRange = joyFire.EnemyAvoidRange * joyFire.EnemyAvoidRange;
            var sqrDistance = Vector3.SqrMagnitude(joyFire.transform.position - _rigidbody.position);

            if (sqrDistance < sqrAvoidRange)
            {
                var avoidCenter = joyFire.transform.position;
                var towards = _rigidbody.position - avoidCenter;
                var desiredVelocity = towards.normalized;
                var currentVelocity = _rigidbody.velocity;

                // The flee speed fades with squared distance: with range 5 and distance 3 the
                // factor is 1 - 9/25 = 0.64, so an avoid speed of 10 becomes a desired 6.4,
                // falling to 0 at the edge.
                var avoidForce = desiredVelocity * joyFire.EnemyAvoidSpeed * (1 - sqrDistance / sqrAvoidRange) - currentVelocity;
                avoidForce = Mathf.Min(avoidForce.magnitude, joyFire.EnemyAvoidForce) * avoidForce.normalized;

                _rigidbody.AddForce(avoidForce);
                
                if (currentVelocity.sqrMagnitude > .1f)
                {
                    var rotateTo = Quaternion.LookRotation(currentVelocity, Vector3.up);
                    var currentRotation = _rigidbody.rotation;
                    currentRotation = Quaternion.Lerp(currentRotation, rotateTo, 5f * Time.fixedDeltaTime);
                    _rigidbody.MoveRotation(currentRotation);
                }
            }
        }
        
    }
}
