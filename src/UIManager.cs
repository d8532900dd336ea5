/*
 * Offers a choice between two upgrades: ActivateUpgradePanel stores the pair, labels each side
 * with its name and shows the canvas; either button hides it, runs that side's upgrade action,
 * then reports completion to GameManager.
 */
using UnityEngine;
using TMPro;

using static PlayerController;

public class UIManager : MonoBehaviour
{
    [SerializeField] GameObject _upgradeCanvas;
    [SerializeField] TextMeshProUGUI _tmpLeft;
    [SerializeField] TextMeshProUGUI _tmpRight;

    (UpgradeMetaData, UpgradeMetaData) _upgrade;

    void Start()
    {
        _upgradeCanvas.SetActive(false);
    }

    void Update()
    {

    }

    public void OnLeftUpgradeButtonPressed()
    {
        _upgradeCanvas.SetActive(false);
        _upgrade.Item1.UpgradeAction();
        GameManager.Instance.OnUpgradeCompleted();
    }

    public void OnRightUpgradeButtonPressed()
    {
        _upgradeCanvas.SetActive(false);
        _upgrade.Item2.UpgradeAction();
        GameManager.Instance.OnUpgradeCompleted();
    }


    public void ActivateUpgradePanel((UpgradeMetaData, UpgradeMetaData) value)
    {
        // Kept so the button handlers can run the chosen pair's actions later.
        _upgrade = value;
        _tmpLeft.text = value.Item1.UpgradeName;
        _tmpRight.text = value.Item2.UpgradeName;

        _upgradeCanvas.SetActive(true);
    }
}
