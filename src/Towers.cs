using DG.Tweening;
using UnityEngine;

/// <summary>
/// A built tower. It rises onto its spot, opens the upgrade panel when touched, swaps itself for
/// its next level on upgrade, and refunds half of all it cost when destroyed.
/// </summary>
public class Towers : ItemPrize {

    public ELEMENT_TYPE type;

    /// <summary>
    /// The next level's tower; null at the top level, where the panel offers no upgrade.
    /// </summary>
    public Towers levelUpObject;

    /// <summary>
    /// Everything paid for this tower, its build cost plus each upgrade.
    /// </summary>
    [HideInInspector]
    public int totalPrize;

    [HideInInspector]
    public BaseElement baseElement;

    [Header("Sounds")]
    public AudioClip destructSound;

    private Vector3 finishPos = Vector3.zero;

    public void SetFinishPos(Vector3 v)
    {
        finishPos = v;
    }

    /// <summary>
    /// The tower is built 10 units below its spot and rises to finishPos.
    /// </summary>
    public void ConstructionStarted()
    {
        transform.DOMove(finishPos, 1f).SetEase(Ease.OutBack);
    }

    public void Touched()
    {
        // The upgrade panel does not open while the build panel is shown.
        if (!LevelSettings.instance.guiManager.buildYourTowers.activeSelf)
        {
            LevelSettings.instance.guiManager.ActivateUpgradePanel(this, baseElement);
            // Tutorial: touching the tower (STEP11) leads to its upgrade button (STEP12).
            if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP11))
            {
                TutorialManager.instance.FinishStep();
                TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP12);
            }
        }
    }

    /// <summary>
    /// Pays the next level's prize and puts that level in this one's place.
    /// </summary>
    public void UpgradeTower()
    {
        UserManager.instance.ModifyEctoplasm(-levelUpObject.prize);
        Towers next = Instantiate(levelUpObject.gameObject, transform.position, transform.rotation).GetComponent<Towers>();
        next.totalPrize = totalPrize + levelUpObject.prize;
        next.baseElement = baseElement;
        LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.SMOKE_CONSTRUCTION, transform.position);
        SoundManager.instance.PlayClip(baseElement.constructSound);
        // Tutorial: after the upgrade (STEP12) comes Start Battle (STEP13).
        if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP12))
        {
            TutorialManager.instance.FinishStep();
            TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP13);
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Refunds half of totalPrize with integer division and frees the spot for a new building.
    /// </summary>
    public void DestroyTower()
    {
        UserManager.instance.ModifyEctoplasm(totalPrize / 2);

        LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.SMOKE_CONSTRUCTION, transform.position);
        baseElement.gameObject.SetActive(true);
        baseElement.ConstructionStarted();
        SoundManager.instance.PlayClip(destructSound, false);

        // Named as when it was built; the power is the tower's level, 1 to 4 (each TOWER_x1 is
        // followed by its levels 2 to 4).
        PersistentDataObject.instance.SetString(STRING_PARAMS.towerName, GetComponent<GachaItem>().level + "-" + GetComponent<TowerAttack>().damage.damageType);
        PersistentDataObject.instance.SetInt(INT_PARAMS.towerPower, (type - ELEMENT_TYPE.TOWER_ELECTRIC1) % 4 + 1);
        PersistentDataObject.instance.SetInt(INT_PARAMS.towerCost, totalPrize);
        AnalyticsManager.instance.TowerDestroyed();

        Destroy(gameObject);
    }
}
