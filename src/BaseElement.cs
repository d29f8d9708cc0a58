/*
 * A build slot in the level that rises during construction phases and sinks during action phases,
 * and shows either a tower model or a strategic model according to its base type. While enabled it
 * listens to StageInfo phase events, and each construction phase starts a polling coroutine that
 * lights its particles when the user can afford an item of its type. Touching it opens the base
 * panel through the GUI manager, gated by tutorial and first-time-user progress. The panel then
 * calls ConstructTower or ConstructStrategic, which charge ectoplasm, spawn the item, record
 * analytics parameters and deactivate this slot.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseElement : MonoBehaviour
{
    /// <summary>
    /// Chooses which child model SelectModel shows, and is passed on when the base panel is opened.
    /// </summary>
    public BaseElementPanel.BASE_TYPE baseType;
    public bool panelUp;

    GameObject towerModel;
    GameObject strategicModel;

    public ParticleSystem activeParticles;
    public ParticleSystem upgradeableEffect;
    Coroutine lightingCoroutine;

    [Header("Sounds")]
    public AudioClip constructSound;

    SoundManager soundManager;

    /// <summary>
    /// Set by ConstructionFinished after sinking the slot, so the next construction phase knows it
    /// has to raise it back.
    /// </summary>
    bool down;

    /// <summary>
    /// Captured once in Start; the raise and sink tweens both target offsets from this height, so
    /// repeated phases never make the slot drift.
    /// </summary>
    private Vector3 initPos;

    void Start() {
        soundManager = SoundManager.instance;
        initPos = transform.position;
        // Both children must exist with exactly these names, or Find returns null and the
        // .gameObject access throws.
        towerModel = transform.Find("TowerModel").gameObject;
        strategicModel = transform.Find("StrategicModel").gameObject;
        SelectModel();
    }

    void SelectModel() {
        if (baseType.Equals(BaseElementPanel.BASE_TYPE.TOWER)) {
            towerModel.SetActive(true);
            strategicModel.SetActive(false);
        }
        else {
            // A strategic slot also starts the barricade tutorial whenever it is shown before that
            // tutorial is flagged done.
            if (!GameManager.instance.tutorialBarricadeDone)
                TutorialManager.instance.StartBarricadeTutorial();
            towerModel.SetActive(false);
            strategicModel.SetActive(true);
        }
    }

    private void OnEnable() {
        // Paired with the removals in OnDisable, so a slot deactivated after construction stops
        // reacting to phase changes.
        StageInfo.OnConstructionPhaseStarted += ConstructionStarted;
        StageInfo.OnActionPhaseStarted += ConstructionFinished;
    }

    private void OnDisable() {
        StageInfo.OnConstructionPhaseStarted -= ConstructionStarted;
        StageInfo.OnActionPhaseStarted -= ConstructionFinished;
    }

    public void ConstructionStarted() {
        Utils.Log("Construction Started");
        // The handler checks the stage state again and does nothing unless it reports
        // construction.
        if (LevelSettings.instance.stageInfo.IsConstruction()) {
            Utils.Log("Lighting Started");
            lightingCoroutine = StartCoroutine(LightningCoroutine());
            // Raises the slot only if an earlier ConstructionFinished lowered it; on the first
            // phase it already sits at initPos.
            if (down) {
                down = false;
                transform.DOMoveY(initPos.y, 2).SetEase(Ease.OutCirc);
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.SMOKE_CONSTRUCTION, initPos);
            }
        }
    }

    public void ConstructionFinished() {
        Utils.Log("Construction Finished");
        StopCoroutine(lightingCoroutine);
        activeParticles.Stop();
        // Sinks 3 units below the start height over 2 seconds; for example, an initPos.y of 0
        // tweens to -3.
        transform.DOMoveY(initPos.y-3, 2).SetEase(Ease.OutCirc);
        LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.SMOKE_CONSTRUCTION, initPos);
        down = true;
    }

    IEnumerator LightningCoroutine() {
        // One random delay between 0 and 0.2 s is drawn and reused for the first wait and every
        // poll, so slots poll at different moments.
        WaitForSeconds waitCheck = new WaitForSeconds(UnityEngine.Random.Range(0f, 0.2f));
        yield return waitCheck;
        // Loops until ConstructionFinished stops it or the component is disabled.
        while (true) {

            // Starts the particles only when they are not already playing and the item is
            // affordable, and stops them whenever it is not affordable.
            if (!activeParticles.isPlaying && UserManager.instance.CheckPrizes(baseType)) {
                activeParticles.Play();
            } else if (!UserManager.instance.CheckPrizes(baseType)) {
                activeParticles.Stop();
            }
            yield return waitCheck;
        }
    }

    public void Touched() {
        // Touches are ignored while the build-your-towers prompt is visible.
        if (!LevelSettings.instance.guiManager.buildYourTowers.activeSelf) {
            Utils.Log("Open Panel Construct");
            Utils.Log("TUTORIALSTEP1: " + TutorialManager.instance.currentStep);
            Utils.Log("CURRENTFTUESTEP1: " + PersistentDataObject.instance.GetFtueStep());
            // Opens when both tutorials are done and either the barricade tutorial is done or this
            // is a tower slot outside barricade steps 0 to 2, which keeps tower slots closed in
            // the middle of the barricade tutorial.
            if (GameManager.instance.tutorialDone && GameManager.instance.ftueDone &&
                (GameManager.instance.tutorialBarricadeDone || (baseType.Equals(BaseElementPanel.BASE_TYPE.TOWER) && 
                    !TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.BARRICADE_STEP0) && 
                    !TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.BARRICADE_STEP1) && 
                    !TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.BARRICADE_STEP2)))) {
                LevelSettings.instance.guiManager.ActivateBasePanel(baseType, this);
            } else if ((!GameManager.instance.tutorialDone && !TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP0))) {
                PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaConstruir_1);
                AnalyticsManager.instance.FtueStepEvent();
                LevelSettings.instance.guiManager.ActivateBasePanel(baseType, this);
            } else if ((GameManager.instance.tutorialDone && TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.BARRICADE_STEP1)) && baseType.Equals(BaseElementPanel.BASE_TYPE.STRATEGIC)) {
                TutorialManager.instance.FinishStepBarricade();
                TutorialManager.instance.StartStepBarricade(TutorialManager.TUTORIAL_STEPS.BARRICADE_STEP2);
                LevelSettings.instance.guiManager.ActivateBasePanel(baseType, this);
            } else if (!GameManager.instance.ftueDone) {
                LevelSettings.instance.guiManager.ActivateBasePanel(baseType, this);
            }
        }
        
    }

    public void ConstructTower(Towers tower) {
        // Deducts the price before spawning; the panel enables the button only when ectoplasm
        // covers the price.
        UserManager.instance.ModifyEctoplasm(-tower.prize);
        soundManager.PlayClip(constructSound);

        // The tower spawns 10 units below the slot and is given the slot position as its
        // destination; totalPrize starts out equal to its own prize.
        GameObject towerObject = Instantiate(tower.gameObject, transform.position - Vector3.up*10f, transform.rotation);
        Towers movingTower = towerObject.GetComponent<Towers>();
        movingTower.totalPrize = movingTower.prize;
        movingTower.SetFinishPos(transform.position);
        movingTower.baseElement = this;
        movingTower.ConstructionStarted();
        LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.SMOKE_CONSTRUCTION, transform.position);
        // Building a tower at tutorial STEP2 records the FTUE step and moves the tutorial on to
        // STEP3.
        if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP2)) {
            PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.PulsaConstruccion_1);
            AnalyticsManager.instance.FtueStepEvent();
            TutorialManager.instance.FinishStep();
            TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP3);
        }

        // The analytics name joins the item level and the damage type with a dash; power is always
        // recorded as 1.
        PersistentDataObject.instance.SetString(STRING_PARAMS.towerName, towerObject.GetComponent<GachaItem>().level + "-" + towerObject.GetComponent<TowerAttack>().damage.damageType);
        PersistentDataObject.instance.SetInt(INT_PARAMS.towerPower, 1);
        PersistentDataObject.instance.SetInt(INT_PARAMS.towerCost, movingTower.prize);
        AnalyticsManager.instance.TowerConstructed();
        // The slot hides itself once the item has been placed, and the item keeps a reference back
        // to it through baseElement.
        gameObject.SetActive(false);
    }

    public void ConstructStrategic(StrategicObject strategic) {
        UserManager.instance.ModifyEctoplasm(-strategic.prize);
        soundManager.PlayClip(constructSound);

        // Unlike a tower, the strategic object spawns at the slot position itself.
        GameObject stratObject = Instantiate(strategic.gameObject, transform.position, transform.rotation);
        StrategicObject movingStrat = stratObject.GetComponent<StrategicObject>();
        movingStrat.SetFinishPos(transform.position);
        movingStrat.baseElement = this;
        LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.SMOKE_CONSTRUCTION, transform.position);
        // Placing a strategic object at barricade step 2 finishes the barricade tutorial step.
        if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.BARRICADE_STEP2))
            TutorialManager.instance.FinishStepBarricade();
        PersistentDataObject.instance.SetString(STRING_PARAMS.towerName, stratObject.GetComponent<GachaItem>().level + "-" + movingStrat.type.ToString());
        PersistentDataObject.instance.SetInt(INT_PARAMS.towerPower, 1);
        PersistentDataObject.instance.SetInt(INT_PARAMS.towerCost, movingStrat.prize);
        AnalyticsManager.instance.TowerConstructed();
        gameObject.SetActive(false);
    }
}
