/*
 * Gives code that finds this component its serialized EnemyBehaviour.
 */
using UnityEngine;

public class EnemyColliderProxy : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] private EnemyBehaviour _enemy;

    public EnemyBehaviour Enemy => _enemy;
}
