/*
 * Drives a top-down player: each render frame Update eases a shader health bar, follows the camera
 * and polls a set of key flags, and each physics step FixedUpdate turns those flags into walking,
 * dashing and mouse-aimed facing, then resets them. Shots come from ShootEventActivate, which
 * spawns a bullet carrying the current damage, piercing and crit values. Enemy contact drains
 * health behind a cooldown, kills heal, and death loads another scene after a delay. Upgrades are
 * closures over the stat fields, offered two at a time and rebuilt after each pick so their labels
 * show fresh values.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class PlayerController : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] Rigidbody _rigidBody;
    [SerializeField] BulletBehaviour _bulletPrefab;
    [SerializeField] Transform _bulletSpawnTransform;
    [SerializeField] CameraController _cameraController;
    [SerializeField] public GameObject shootParticle;
    [SerializeField] Animator _animator;
    [SerializeField] public float minRot;
    [SerializeField] public float maxRot;
    [SerializeField] Material _strangeTrailMat;
    [SerializeField] Material _healthBarMat;

    [Header("Settings")]
    [SerializeField] float _speed;
    [SerializeField] float _camFollowSpeed;
    [SerializeField] float _rotationLerpSpeed;
    [SerializeField] float _dashCooldown;
    [SerializeField] float _critChance;
    [SerializeField] int _piercingValue;
    [SerializeField] float _killRestoresHealthValue;
    [SerializeField] float _currentHealth = 100;
    [SerializeField] float _maxHealth = 100;
    [SerializeField] float _dashRange = 3;
    [SerializeField] float _dashDuration = 0.25f;
    [SerializeField] float _shootSpeed = 3;
    [SerializeField] float _damageValue = 10;

    [SerializeField] float _takeDamageCooldown = 0.5f;
    [SerializeField] float _takeDamageValue = 20;

    [Header("Upgrade Settings")]
    [SerializeField] float _damageUpgradeValue;
    [SerializeField] float _fireRateUpgradeValue;
    [SerializeField] float _dashCooldownUpgradeValue;
    [SerializeField] float _dashRangeUpgradeValue;
    [SerializeField] float _killRestoreHealthUpgradeValue;
    [SerializeField] int _piercingUpgradeValue;
    [SerializeField] float _critChanceUpgradeValue;

    [SerializeField] GameObject _healthBar;
    Vector3 healthBarPos;

    bool _isDashing;
    bool _isDead = false;

    float _smoothHealth;


    #region UPGRADES
    /// <summary>
    /// Pairs a stat change with its menu label; invoking UpgradeAction mutates fields of the owning
    /// controller.
    /// </summary>
    public class UpgradeMetaData
    {
        public UpgradeMetaData(Action upgradeAction, string upgradeName)
        {
            UpgradeAction = upgradeAction;
            UpgradeName = upgradeName;
        }

        public Action UpgradeAction;
        public string UpgradeName;
    }

    InputFlag _IfLeft = new InputFlag(KeyCode.A);
    InputFlag _IfRight = new InputFlag(KeyCode.D);
    InputFlag _IfUp = new InputFlag(KeyCode.W);
    InputFlag _IfDown = new InputFlag(KeyCode.S);
    InputFlag _IfDash = new InputFlag(KeyCode.Space);
    InputFlag _IfShoot = new InputFlag(KeyCode.Mouse0);

    Vector2Int _inputDirection = Vector2Int.zero;
    /// <summary>
    /// Filled in Start; Update calls SetFlags on each and FixedUpdate reads them, then calls
    /// ResetFlags, so input caught between physics steps is seen once.
    /// </summary>
    List<InputFlag> _inputFlags;

    /// <summary>
    /// Counts up only while not dashing; a dash is allowed once it exceeds _dashCooldown.
    /// </summary>
    float _dashCooldownTimer;

    int _playerPosShaderId;

    /// <summary>
    /// Draws two distinct upgrades; with the seven entries CreateUpgradeList adds, the loop redraws
    /// the second index until it differs from the first.
    /// </summary>
    public (UpgradeMetaData, UpgradeMetaData) GetUpgradePair()
    {
        int firstIndex = UnityEngine.Random.Range(0, _upgradeList.Count);
        int secondIndex = firstIndex;

        while (secondIndex == firstIndex)
        {
            secondIndex = UnityEngine.Random.Range(0, _upgradeList.Count);
        }

        return (_upgradeList[firstIndex], _upgradeList[secondIndex]);
    }

    int _healthShaderId;

    /// <summary>
    /// Rebuilt by CreateUpgradeList in Awake and after each completed upgrade.
    /// </summary>
    List<UpgradeMetaData> _upgradeList;

    /// <summary>
    /// Advanced in Update and checked in OnCollisionStay, so contact damage waits at least
    /// _takeDamageCooldown seconds between hits.
    /// </summary>
    float _takeDamageTimer;

    #endregion

    public bool IsDead { get { return _isDead; } }

    void Awake()
    {
        // Starts as a full bar (ratio 1); Update eases it toward the real health ratio.
        _smoothHealth = 1;
        _playerPosShaderId = Shader.PropertyToID("_PlayerPos");
        _healthShaderId = Shader.PropertyToID("_Health");
        _isDead = false;

        CreateUpgradeList();
    }

    private void CreateUpgradeList()
    {
        // Each label string is formatted now, so its "Current" value is a snapshot;
        // OnUpgradeCompleted rebuilds the list so labels track the upgraded stats.
        _upgradeList?.Clear();

        _upgradeList = new List<UpgradeMetaData>();

        UpgradeMetaData damage = new UpgradeMetaData(() => { this._damageValue += this._damageUpgradeValue; }, $"Damage +{_damageUpgradeValue}\nCurrent = {_damageValue}");
        UpgradeMetaData fireRate = new UpgradeMetaData(() => { this._shootSpeed += this._fireRateUpgradeValue; UpdateShootSpeed(_shootSpeed); }, $"Fire Rate +{_fireRateUpgradeValue}\nCurrent = {_shootSpeed}");
        UpgradeMetaData piercingVal = new UpgradeMetaData(() => { this._piercingValue += this._piercingUpgradeValue; }, $"Piercing +{_piercingUpgradeValue}\nCurrent = {_piercingValue}");
        UpgradeMetaData restoreHealth = new UpgradeMetaData(() => { this._killRestoresHealthValue += this._killRestoreHealthUpgradeValue; }, $"Vampirism +{_killRestoreHealthUpgradeValue}\nCurrent = {_killRestoresHealthValue}");
        // Crit chance is held to 0..100 after each upgrade; dash cooldown below is floored at 0.
        UpgradeMetaData critChance = new UpgradeMetaData(() => { this._critChance += this._critChanceUpgradeValue; this._critChance = Mathf.Clamp(_critChance, 0, 100); }, $"Crit Chance +{_critChanceUpgradeValue}\nCurrent = {_critChance}");
        UpgradeMetaData dashRange = new UpgradeMetaData(() => { this._dashRange += this._dashRangeUpgradeValue; }, $"Dash Range +{_dashRangeUpgradeValue}\nCurrent = {_dashRange}");
        UpgradeMetaData dashCooldown = new UpgradeMetaData(() => { this._dashCooldown -= this._dashCooldownUpgradeValue; this._dashCooldown = Mathf.Max(_dashCooldown, 0); }, $"Dash Cooldown -{_dashCooldownUpgradeValue}\nCurrent = {_dashCooldown}");

        this._upgradeList.Add(damage);
        this._upgradeList.Add(fireRate);
        this._upgradeList.Add(piercingVal);
        this._upgradeList.Add(restoreHealth);
        this._upgradeList.Add(critChance);
        this._upgradeList.Add(dashRange);
        this._upgradeList.Add(dashCooldown);
    }

    void Start()
    {
        void Init()
        {
            UpdateShootSpeed(_shootSpeed);
            _rigidBody = GetComponent<Rigidbody>();
            _inputFlags = new List<InputFlag>();
            _inputFlags.Add(_IfLeft);
            _inputFlags.Add(_IfRight);
            _inputFlags.Add(_IfDown);
            _inputFlags.Add(_IfUp);
            _inputFlags.Add(_IfDash);
            _inputFlags.Add(_IfShoot);
            _isDashing = false;
        }

        // The bar's local offset is kept, then the bar is detached so it doesn't rotate with the
        // player; Update re-adds the offset to the player's world position every frame.
        healthBarPos = _healthBar.transform.localPosition;
        _healthBar.transform.SetParent(null);

        Init();
        // Both are zeroed here, overriding any Inspector values.
        minRot = 0;
        maxRot = 0;
    }

    private void UpdateShootSpeed(float newShootSpeed)
    {
        _shootSpeed = newShootSpeed;
        // Keeps the animator's attack speed tied to fire rate; the fire-rate upgrade routes
        // through here for that reason.
        _animator.SetFloat("shootMultiplier", _shootSpeed);
    }

    void Update()
    {


        void UpdateInputFlags()
        {
            foreach (var flags in _inputFlags) flags.SetFlags();
        }

        { // Health bar update
            // Runs before the death check, so the bar still drains to zero after death. Example:
            // smooth 1, health 80/100, deltaTime 0.02 gives t 0.1 and a new value of 0.98.
            _smoothHealth = Mathf.Lerp(_smoothHealth, _currentHealth / _maxHealth, 5 * Time.deltaTime);

            _healthBarMat.SetFloat(_healthShaderId, _smoothHealth);
        }


        if (_isDead) return;

        _healthBar.transform.position = transform.position + healthBarPos;

        _takeDamageTimer += Time.deltaTime;

        // Feeds the player position to the trail material and the camera every frame.
        _strangeTrailMat.SetVector(_playerPosShaderId, _rigidBody.position);
        _cameraController.SetLerpTarget(_rigidBody.position);

        UpdateInputFlags();
    }

    void FixedUpdate()
    {
        if (_isDead) return;

        UpdateMovement();
        HandleShootAction();
        // Flags are cleared only after movement and shooting have read them in this step.
        ResetInputFlags();


        void UpdateMovement()
        {
            CalculateInputDirection();

            float step = _speed * Time.fixedDeltaTime;

            Vector2 direction = ((Vector2)_inputDirection).normalized;

            Vector3 directionVec3 = new Vector3(direction.x, 0, direction.y);

            Vector3 newPosition = _rigidBody.position;

            if (!_isDashing)
            {
                // In FixedUpdate Time.deltaTime returns the fixed step, so this matches
                // fixedDeltaTime.
                _dashCooldownTimer += Time.deltaTime;

                if (_dashCooldownTimer > _dashCooldown)
                {
                    // A ready dash takes the place of normal movement for this step.
                    if (_IfDash.Start)
                    {
                        _dashCooldownTimer = 0;
                        _isDashing = true;

                        // Dashes along the normalized input; with no input the target equals the
                        // current position.
                        Vector3 dashTarget = _rigidBody.position + directionVec3 * _dashRange;

                        // The tween moves the body over _dashDuration; while _isDashing is true
                        // this whole block is skipped, so neither walking nor turning happens
                        // until the callback clears it.
                        _rigidBody.DOMove(dashTarget, _dashDuration).OnKill(() => _isDashing = false);

                    }
                    else
                    {
                        newPosition += directionVec3 * step;
                    }
                }
                else
                {
                    newPosition += directionVec3 * step;
                }

                _rigidBody.MovePosition(newPosition);


                // The normalized direction has squared length 1 or 0, so this only turns the
                // player while a key moves it.
                if (directionVec3.sqrMagnitude > 0.1f)
                {

                    Quaternion rotateTo = Quaternion.LookRotation(directionVec3, Vector3.up);
                    Quaternion currentRotation = _rigidBody.rotation;
                    // Eases toward the walking direction at a fraction of _rotationLerpSpeed per
                    // step rather than snapping.
                    currentRotation = Quaternion.Lerp(currentRotation, rotateTo, _rotationLerpSpeed * Time.fixedDeltaTime);
                    _rigidBody.MoveRotation(currentRotation);
                }
            }
        }



        void ResetInputFlags()
        {
            foreach (var flags in _inputFlags)
                flags.ResetFlags();
        }


        void HandleShootAction()
        {
            if(_IfShoot.Start)
            _animator.SetBool("attack", true);
            if(_IfShoot.End)
            _animator.SetBool("attack", false);

            // While fire is held the player snaps to face the cursor, which takes over the eased
            // walking turn.
            if (_IfShoot.Update)
            {
                // Horizontal plane at height 1, where the cursor ray is projected.
                Plane plane = new Plane(Vector3.up, new Vector3(0, 1, 0)); // ground plane
                Ray ray = _cameraController.Camera.ScreenPointToRay(Input.mousePosition); // our ray
                float distance;

                // if the ray hits the plane...
                plane.Raycast(ray, out distance);

                // get the hit point:
                Vector3 rotationDirection = ray.GetPoint(distance) - _rigidBody.position;

                rotationDirection.Normalize();
                // Flattened so the look rotation stays level.
                rotationDirection.y = 0;
                var rotateTo = Quaternion.LookRotation(rotationDirection, Vector3.up);

                _rigidBody.rotation = rotateTo;
            }
        }


        void CalculateInputDirection()
        {
            // Seeds from last step's direction so that when both opposite keys are held and
            // neither just went down, the earlier choice is kept.
            int horizontalValue = _inputDirection.x;
            int verticalvalue = _inputDirection.y;

            // true: walking // false: Idle
            bool walk = horizontalValue != 0 || verticalvalue != 0;

            // With both keys held the key pressed this step wins; e.g. holding A then pressing D
            // switches x from -1 to 1.
            if (_IfLeft.Update && _IfRight.Update)
            {
                if (_IfLeft.Start)
                {
                    horizontalValue = -1;
                }
                if (_IfRight.Start)
                {
                    horizontalValue = 1;
                }
            }
            else if (_IfLeft.Update)
                horizontalValue = -1;
            else if (_IfRight.Update)
                horizontalValue = 1;
            else horizontalValue = 0;

            if (_IfDown.Update && _IfUp.Update)
            {
                if (_IfDown.Start)
                {
                    verticalvalue = -1;
                }
                if (_IfUp.Start)
                {
                    verticalvalue = 1;
                }
            }
            else if (_IfDown.Update)
                verticalvalue = -1;
            else if (_IfUp.Update)
                verticalvalue = 1;
            else verticalvalue = 0;


            bool newWalk = horizontalValue != 0 || verticalvalue != 0;

            // The run bool is set only on idle-to-moving and moving-to-idle changes, not every
            // step.
            if (walk == false)
            {
                if (newWalk)
                {
                    //Start Run Animation
                    _animator.SetBool("run", true);
                }
            }

            if (walk == true && newWalk == false)
            {
                //Start Stop Animation
                _animator.SetBool("run", false);
            }

            _inputDirection = new Vector2Int(horizontalValue, verticalvalue);
        }
    }

    internal void ShootEventActivate()
    {
        if (_isDead) return;

        void Shoot(Quaternion rot)
        {
            // The bullet uses the body rotation and the muzzle effect the spawn transform's
            // rotation.
            var bullet = Instantiate(_bulletPrefab, _bulletSpawnTransform.position, rot);
            Instantiate(shootParticle, _bulletSpawnTransform.position, _bulletSpawnTransform.rotation);

            // The bullet receives the stat values current at the moment of the shot; later
            // upgrades don't change bullets already fired.
            var dependency = new BulletBehaviour.Dependency();
            dependency.Parent = this;
            dependency.Damage = _damageValue;
            dependency.PiercingVal = _piercingValue;
            dependency.CritChance = _critChance;

            bullet.Init(dependency);
        }

        Shoot(_rigidBody.rotation);
    }

    internal void OnEnemyDied(EnemyBehaviour enemyBehaviour)
    {
        if (_isDead) return;

        // Heals by the vampirism value, capped at max health.
        _currentHealth += _killRestoresHealthValue;

        if (_currentHealth > _maxHealth)
            _currentHealth = _maxHealth;

    }

    internal void OnUpgradeCompleted()
    {
        CreateUpgradeList();
    }

    void OnCollisionStay(Collision collision)
    {
        if (_isDead) return;

        // Checked on every contact step; only colliders carrying EnemyColliderProxy deal damage.
        // With the 0.5 s cooldown and 20 damage, 100 health lasts five hits.
        if (_takeDamageTimer > _takeDamageCooldown)
        {
            var enemyColliderProxy = collision.collider.GetComponent<EnemyColliderProxy>();

            if (enemyColliderProxy != null)
            {
                _takeDamageTimer = 0;
                TakeDamage(_takeDamageValue);
            }

        }
    }

    private void TakeDamage(float takeDamageValue)
    {
        _currentHealth -= takeDamageValue;

        // Health is clamped to zero so the bar ratio never goes negative.
        if (_currentHealth <= 0)
        {
            _currentHealth = 0;
            OnDeath();
        }
    }



    private void OnDeath()
    {
        _isDead = true;
        _animator.SetBool("dead", true);

        // Loads the scene at build index 6 after four seconds, leaving time for the death
        // animation.
        DOVirtual.DelayedCall(4.0f, () =>
        {
            SceneManager.LoadScene(6);
        });
    }
}
