/*
 * Holds the scene-wide singleton that other components reach through Instance, and lazily finds
 * the player, JoyFire and UI when they are not assigned. Each frame it handles the scene-load keys
 * and, while the player is alive, spawns enemies on a timer around the player up to a cap;
 * OnEnemyDied lowers the live count. It also runs the upgrade flow: JoyFire calls
 * TriggerUpgradeUi, which shows the choices while time slows to a stop. OnUpgradeCompleted then
 * restores time and relocates JoyFire.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class GameManager : MonoBehaviour
{
    private static GameManager _instance;
    [SerializeField] private PlayerController _playerController;
    [SerializeField] private JoyFire _joyFire;
    [SerializeField] private UIManager _uiManager;

    private Tween _timeScaleTween;

    [Header("Enemy Spawner Settings")]
    [SerializeField] private EnemyBehaviour _enemyPrefab;
    [SerializeField] private float _enemySpawnMinRange = 10f;
    [SerializeField] private float _enemySpawnMaxRange = 15f;
    [SerializeField] private float _enemySpawnCooldown;
    [SerializeField] private int _enemyMaxSpawnCount = 20;

    private float _enemySpawnTimer;

    private int _currentEnemyCount = 0;

    public static GameManager Instance => _instance;

    /// <summary>
    /// A second GameManager destroys its own GameObject, so the first one awakened keeps Instance.
    /// </summary>
    private void Awake()
    {
        if(_instance == null)
        {
            _instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public UIManager UIManager
    {
        get
        {
            if(_uiManager == null)
            {
                _uiManager = FindAnyObjectByType<UIManager>();
            }
            return _uiManager;
        }
    }

    public PlayerController PlayerController
    {
        get
        {
            if(_playerController == null)
            {
                _playerController = FindAnyObjectByType<PlayerController>();
            }

            return _playerController;
        }
    }

    public JoyFire JoyFire
    {
        get
        {
            if (_joyFire == null)
            {
                _joyFire = FindAnyObjectByType<JoyFire>();
            }

            return _joyFire;
        }
    }

    private void Start()
    {
        Application.targetFrameRate = 60;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.R))
        {
            SceneManager.LoadScene(6);
        }

        if (Input.GetKeyDown(KeyCode.F1) || Input.GetKeyDown(KeyCode.Escape))
        {
            SceneManager.LoadScene(0);
        }

        // Reading PlayerController here also fills _playerController if it was unassigned, which
        // SpawnEnemies then reads directly.
        if (PlayerController.IsDead)
        {
            return;
        }
        
        SpawnEnemies();
    }

    private void SpawnEnemies()
    {
        _enemySpawnTimer += Time.deltaTime;
        // The timer keeps accumulating while the cap is reached, so if the cooldown has already
        // elapsed, a spawn follows as soon as a slot frees up.
        if (_currentEnemyCount < _enemyMaxSpawnCount && _enemySpawnTimer > _enemySpawnCooldown)
        {
            _enemySpawnTimer = 0f;
            var range = Random.Range(_enemySpawnMinRange, _enemySpawnMaxRange);
            var playerPos = _playerController.transform.position;
            // A random angle picks a point on a flat ring around the player: angle π/2 gives
            // direction (0, 0, 1), and range 12 puts the enemy 12 units along +Z.
            var rads = Random.Range(0f, 1f) * Mathf.PI * 2;
            var direction = new Vector3(Mathf.Cos(rads), 0, Mathf.Sin(rads));
            var spawnPos = direction * range + playerPos;
            var enemy = Instantiate(_enemyPrefab, spawnPos, Quaternion.identity);
            enemy.Init(new EnemyBehaviour.Dependency
            {
                PlayerController = _playerController
            });
            _currentEnemyCount++;
        }
    }

    public void TriggerUpgradeUi()
    {
        UIManager.ActivateUpgradePanel(_playerController.GetUpgradePair());
        // SetUpdate(true) runs the tween on unscaled time; otherwise lowering timeScale would also
        // slow the tween itself. Time reaches 0 after 2 real seconds.
        _timeScaleTween = DOVirtual.Float(1f, 0f, 2f, val =>
        {
            Time.timeScale = val;
        }).SetUpdate(true);
    }

    public void OnUpgradeCompleted()
    {
        PlayerController.OnUpgradeCompleted();
        JoyFire.FindNewPlace();
        // Killing the slowdown first stops it from overwriting the ramp back up, which starts from
        // whatever scale had been reached.
        _timeScaleTween?.Kill();
        DOVirtual.Float(Time.timeScale, 1f, 1f, val =>
        {
            Time.timeScale = val;
        }).SetUpdate(true);
    }

    public void OnEnemyDied(EnemyBehaviour enemyBehaviour)
    {
        // Frees a slot under the spawn cap checked in SpawnEnemies.
        _currentEnemyCount--;
        PlayerController.OnEnemyDied(enemyBehaviour);
    }
}
