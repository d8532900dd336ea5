/*
 * Drives a fired projectile: Init stores the shot's stats, eases its speed along its forward axis
 * from _bulletMinSpeed to _bulletMaxSpeed, fades its light up and schedules self-destruction after
 * 5 seconds. On touching an object that has an EnemyColliderProxy, it spawns a hit effect and
 * damages that enemy, possibly doubled by a crit roll. It is destroyed once its piercing count is
 * spent.
 */
using UnityEngine;
using DG.Tweening;

public class BulletBehaviour : MonoBehaviour
{
    public class Dependency
    {
        public PlayerController Parent;
        public float Damage;
        public float CritChance;
        public int PiercingVal;
    }

    [Header("Dependencies")]
    [SerializeField] private Rigidbody _rigidbody;
    [SerializeField] private Transform _scalePivotTransform;
    [SerializeField] private Light _light;

    [SerializeField] public GameObject hitEffect;
    [SerializeField] private Ease _bulletSpeedEase = Ease.InCubic;
    [SerializeField] private float _bulletSpeedRampUpDuration = 0.25f;
    [SerializeField] private float _bulletMinSpeed = 0.1f;
    [SerializeField] private float _bulletMaxSpeed = 10f;

    private Dependency _dep;
    private Tween _bulletSpeedTween;

    public void Init(Dependency dep)
    {
        _dep = dep;
        _rigidbody.velocity = transform.forward * 10f;

        // The tween feeds an eased 0..1 value into a lerp, so with InCubic the bullet stays near
        // min speed early and reaches max speed at the end of the ramp.
        _bulletSpeedTween = DOVirtual
            .Float(0f, 1f, _bulletSpeedRampUpDuration, value =>
            {
                var newSpeed = Mathf.Lerp(_bulletMinSpeed, _bulletMaxSpeed, value);
                _rigidbody.velocity = transform.forward * newSpeed;
            })
            .SetEase(_bulletSpeedEase);

        _light.DOIntensity(1f, .25f);

        Destroy(gameObject, 5f);
    }

    private void OnTriggerEnter(Collider other)
    {
        var enemyColliderProxy = other.GetComponent<EnemyColliderProxy>();
        if (enemyColliderProxy != null)
        {
            Instantiate(hitEffect, transform.position, transform.rotation);
            // CritChance is a percentage clamped to 0..1 after dividing by 100, so a value of 25
            // gives a one-in-four chance of doubling Damage 10 to 20.
            float critmultiplier = Mathf.Clamp01(_dep.CritChance/100) > Random.Range(0f, 1f) ? 2 : 1;
            enemyColliderProxy.Enemy.TakeDamage(this, _dep.Parent, _dep.Damage * critmultiplier);
            // PiercingVal drops by one per hit and the bullet is destroyed on the hit where it is
            // 0, so a value of 2 lets it hit three enemies.
            if (_dep.PiercingVal == 0)
            {
                _bulletSpeedTween?.Kill(false);
                Destroy(gameObject);
            }
            _dep.PiercingVal--;
        }
    }
}
