/*
 * Forwards each ShootEvent call to the serialized PlayerController's ShootEventActivate.
 */
using UnityEngine;
using DG.Tweening;

public class AnimEventProxy : MonoBehaviour
{
    [SerializeField] private PlayerController _playerController;

    public void ShootEvent()
    {
        _playerController.ShootEventActivate();
    }
}
