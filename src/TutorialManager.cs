/*
 * Drives a step-by-step guided tutorial from one persistent object. Other code calls StartStep
 * with the current step to switch on overlay objects that block parts of the screen and to show a
 * pulsing pointer hand, then calls FinishStep to clear the overlays and move currentStep up by
 * one. The main sequence runs from STEP0 to STEP34; after it the step becomes COMPLETED and
 * GameManager and QuestManager are told. Two short side sequences, barricade and bracer, have
 * their own start, step and finish methods and also end in COMPLETED. Overlay sets are chosen per
 * device, while hand positions are indexed by the step number itself.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class TutorialManager : MonoBehaviour
{ 
    /// <summary>
    /// The code relies on these values being consecutive. FinishStep advances by adding one to the
    /// integer value, and ActivateHandDelayed uses the value minus one as an array index, so STEP0
    /// (1) maps to hand position 0 and STEP34 (35) to position 34. Inserting or reordering members
    /// shifts both.
    /// </summary>
    public enum TUTORIAL_STEPS
    {
        DISABLED = 0,
        STEP0 = 1,
        STEP1 = 2,
        STEP2 = 3,
        STEP3 = 4,
        STEP4 = 5,
        STEP5 = 6,
        STEP6 = 7,
        STEP7 = 8,
        STEP8 = 9,
        STEP9 = 10,
        STEP10 = 11,
        STEP11 = 12,
        STEP12 = 13,
        STEP13 = 14,
        STEP14 = 15,
        STEP15 = 16,
        STEP16 = 17,
        STEP17 = 18,
        STEP18 = 19,
        STEP19 = 20,
        STEP20 = 21,
        STEP21 = 22,
        STEP22 = 23,
        STEP23 = 24,
        STEP24 = 25,
        STEP25 = 26,
        STEP26 = 27,
        STEP27 = 28,
        STEP28 = 29,
        STEP29 = 30,
        STEP30 = 31,
        STEP31 = 32,
        STEP32 = 33,
        STEP33 = 34,
        STEP34 = 35,
        BARRICADE_STEP0 = 36,
        BARRICADE_STEP1 = 37,
        BARRICADE_STEP2 = 38,
        BRACER_STEP0 = 39,
        BRACER_STEP1 = 40,
        COMPLETED = 41
    };

    [System.Serializable]
    public struct EnemyInfo
    {
        public ELEMENT_TYPE enemy;
        public EnemyController.ENEMY_LEVEL level;
    }
    
    /// <summary>
    /// Serializable, so each field shows in the inspector as part of the tutorial field and is
    /// saved with the component.
    /// </summary>
    [System.Serializable]
    public class TutorialInfo
    {
        public GameObject stageInfo;
        public GameObject scenario;
        public CharacterPosition characterPosition;
        public GameObject baseElements;
        public int coinsReward;
        public LevelManager.ItemReward[] itemsReward;
        public List<EnemyInfo> enemies;

    }

    /// <summary>
    /// Holds one set of overlay objects per device layout. Every Activate method switches on
    /// blocker together with its own group, and DeactivateBlocker calls SetActive on every field
    /// here, so an unassigned field in the active entry makes that call throw.
    /// </summary>
    [System.Serializable]
    public class Blockers
    {   
        public GameObject blocker;
        public GameObject quiverBlocker;
        public GameObject bracerBlocker;
        public GameObject pauseBlocker;
        public GameObject startGameBlocker;
        public GameObject destructBlocker;

        public GameObject topBlocker;
        public GameObject playerUnlockBlocker;
        public GameObject inventoryBlocker;
        public GameObject darkBookBlocker;
        public GameObject shopBlocker;
        public GameObject questsBlocker;
        public GameObject levelBlocker;
        public GameObject chestsMenuBlocker;
        public GameObject backBlocker;
        public GameObject buttonsInventoryBlocker;
        public GameObject defaultArrowInventoryBlocker;
        public GameObject closeSelectedItemBlocker;
        public GameObject levelSelectedBlocker;
        public GameObject arrowsBlocker;
        public GameObject bowsBlocker;
        public GameObject bracersBlocker;
        public GameObject goToBattleBlocker;
    }

    /// <summary>
    /// Serialized, so its inspector value is the starting point. Awake advances it once when the
    /// main tutorial is not done, e.g. DISABLED (0) becomes STEP0 (1).
    /// </summary>
    public TUTORIAL_STEPS currentStep;
    
    public TutorialInfo tutorial;
     
    /// <summary>
    /// Indexed by deviceType, so the list needs an entry for each device type value, in the order
    /// of that enum's integers.
    /// </summary>
    [Header("Blockers")]
    public List<Blockers> blockers;
    
    [Header("Hand")]
    public GameObject hand;
    public GameObject handImage;
    public GameObject tutorialCamera;
    /// <summary>
    /// Indexed by step value minus one, not by device; the device only picks which of the three
    /// arrays is read. Each array needs an entry at the index of every step that shows the hand,
    /// e.g. index 38 for BRACER_STEP0 (39).
    /// </summary>
    public Transform[] handPositionsPhone;
    public Transform[] handPositionsTablet;
    public Transform[] handPositionsLargePhone;

    
    /// <summary>
    /// Set by the first instance to wake; later copies destroy themselves in Awake.
    /// </summary>
    public static TutorialManager instance;
    
    /// <summary>
    /// Kept so that FinishStepBracer can cancel the ten-second automatic finish.
    /// </summary>
    private Coroutine deactivateBracerRoutine;
    /// <summary>
    /// Holds only the most recently started delayed activation, which is the one DeactivateHand
    /// stops.
    /// </summary>
    private Coroutine activateHandRoutine;
    /// <summary>
    /// Cached integer form of GameManager's device type, used as the index into blockers.
    /// </summary>
    private int deviceType;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;

            // Keeps the object and its currentStep across scene loads.
            DontDestroyOnLoad(gameObject);
            
            // Read only once, here, so GameManager.instance must already exist when this Awake
            // runs.
            deviceType = (int)GameManager.instance.deviceType;
        
            
            // Starts an endless pulse: ScaleDownHand and ScaleUpHand each schedule the other when
            // they complete.
            ScaleDownHand();

            if (!GameManager.instance.tutorialDone)
            {
                // Clears all blockers and moves currentStep one value on, e.g. from DISABLED to
                // STEP0, ready for the first StartStep call.
                FinishStep();
            }
        }
        else
        {
            // A copy that arrives with a later scene load is removed, so only one manager drives
            // the tutorial.
            Destroy(gameObject);
        }
    }

    private void ScaleUpHand()
    {
        // Grows to 1.1 over 0.75 s and then hands off to ScaleDownHand. SetUpdate(true) makes the
        // tween independent of Time.timeScale, so the hand keeps pulsing while time is stopped.
        handImage.transform
            .DOScale(1.1f, 0.75f)
            .OnComplete(ScaleDownHand)
            .SetEase(Ease.InSine).SetUpdate(true);
    }

    private void ScaleDownHand()
    {
        handImage.transform
            .DOScale(0.9f, 0.75f)
            .OnComplete(ScaleUpHand)
            .SetEase(Ease.InSine).SetUpdate(true);
    }

    /// <summary>
    /// Like the other Activate methods it only switches objects on, so objects left on by an
    /// earlier set stay on unless DeactivateBlocker runs first. destructBlocker is not part of this
    /// set; individual steps handle it.
    /// </summary>
    public void ActivateBlockerGameplay()
    {
        blockers[deviceType].blocker.SetActive(true);
        blockers[deviceType].quiverBlocker.SetActive(true);
        blockers[deviceType].bracerBlocker.SetActive(true);
        blockers[deviceType].pauseBlocker.SetActive(true);
        blockers[deviceType].startGameBlocker.SetActive(true);
    }

    public void ActivateBlockerMenu()
    {
        blockers[deviceType].blocker.SetActive(true);
        blockers[deviceType].topBlocker.SetActive(true);
        blockers[deviceType].playerUnlockBlocker.SetActive(true);
        blockers[deviceType].inventoryBlocker.SetActive(true);
        blockers[deviceType].darkBookBlocker.SetActive(true);
        blockers[deviceType].shopBlocker.SetActive(true);
        blockers[deviceType].questsBlocker.SetActive(true);
        blockers[deviceType].levelBlocker.SetActive(true);
        blockers[deviceType].chestsMenuBlocker.SetActive(true);
    }

    public void ActivateBlockerInventory()
    {
        blockers[deviceType].blocker.SetActive(true);
        blockers[deviceType].topBlocker.SetActive(true);
        blockers[deviceType].backBlocker.SetActive(true);
        blockers[deviceType].buttonsInventoryBlocker.SetActive(true);
        blockers[deviceType].defaultArrowInventoryBlocker.SetActive(true);
    }

    public void ActivateBlockerEquipment()
    {
        blockers[deviceType].blocker.SetActive(true);
        blockers[deviceType].quiverBlocker.SetActive(true);
        blockers[deviceType].arrowsBlocker.SetActive(true);
        blockers[deviceType].bowsBlocker.SetActive(true);
        blockers[deviceType].bracersBlocker.SetActive(true);
        blockers[deviceType].backBlocker.SetActive(true);
        blockers[deviceType].goToBattleBlocker.SetActive(true);
    }

    public void ActivateBlockerLevelSelected()
    {
        blockers[deviceType].blocker.SetActive(true);
        blockers[deviceType].topBlocker.SetActive(true);
        blockers[deviceType].levelSelectedBlocker.SetActive(true);
    }

    /// <summary>
    /// Switches off every field in the device's set, including those that only single steps turn
    /// on, such as destructBlocker and closeSelectedItemBlocker.
    /// </summary>
    public void DeactivateBlocker()
    {
        blockers[deviceType].blocker.SetActive(false);
        blockers[deviceType].quiverBlocker.SetActive(false);
        blockers[deviceType].bracerBlocker.SetActive(false);
        blockers[deviceType].pauseBlocker.SetActive(false);
        blockers[deviceType].startGameBlocker.SetActive(false);
        blockers[deviceType].destructBlocker.SetActive(false);
        
        blockers[deviceType].topBlocker.SetActive(false);
        blockers[deviceType].playerUnlockBlocker.SetActive(false);
        blockers[deviceType].inventoryBlocker.SetActive(false);
        blockers[deviceType].darkBookBlocker.SetActive(false);
        blockers[deviceType].shopBlocker.SetActive(false);
        blockers[deviceType].questsBlocker.SetActive(false);
        blockers[deviceType].levelBlocker.SetActive(false);
        blockers[deviceType].chestsMenuBlocker.SetActive(false);
        blockers[deviceType].backBlocker.SetActive(false);
        blockers[deviceType].buttonsInventoryBlocker.SetActive(false);
        blockers[deviceType].defaultArrowInventoryBlocker.SetActive(false);
        blockers[deviceType].closeSelectedItemBlocker.SetActive(false);
        blockers[deviceType].levelSelectedBlocker.SetActive(false);
        blockers[deviceType].arrowsBlocker.SetActive(false);
        blockers[deviceType].bowsBlocker.SetActive(false);
        blockers[deviceType].bracersBlocker.SetActive(false);
        blockers[deviceType].goToBattleBlocker.SetActive(false);
    }

    /// <summary>
    /// Replaces activateHandRoutine without stopping the earlier routine. Callers that need a clean
    /// start call DeactivateHand first, as several steps do.
    /// </summary>
    public void ActivateHand(float time = 0f)
    {
        activateHandRoutine = StartCoroutine(ActivateHandDelayed(time));
    }

    IEnumerator ActivateHandDelayed(float time)
    {
        // WaitForSeconds counts scaled time, so the delay stalls while Time.timeScale is 0.
        yield return new WaitForSeconds(time);

        tutorialCamera.SetActive(true);

        hand.SetActive(true);

        // The step is read after the wait, so if currentStep changed during the delay the hand
        // goes to the new step's position. Any device type other than tablet and phone uses the
        // large-phone array.
        if (GameManager.instance.deviceType.Equals(DEVICE_TYPE.TABLET))
        {
            // For example, STEP5 (6) reads handPositionsTablet[5].
            hand.transform.position = handPositionsTablet[(int)currentStep - 1].position;
        }
        else if (GameManager.instance.deviceType.Equals(DEVICE_TYPE.PHONE))
        {
            hand.transform.position = handPositionsPhone[(int)currentStep - 1].position;
        }
        else
        {
            hand.transform.position = handPositionsLargePhone[(int)currentStep - 1].position;
        }
    }

    public void DeactivateHand()
    {
        // A delayed activation still pending from an earlier step must not show the hand again.
        if (activateHandRoutine != null)
        {
            StopCoroutine(activateHandRoutine);
        }
        hand.SetActive(false);
        // Hides tutorialCamera as well, because ActivateHandDelayed switches it on together with
        // the hand.
        tutorialCamera.SetActive(false);
    }

    /// <summary>
    /// Sets up the overlays and the hand for the given step but leaves currentStep unchanged, and
    /// the hand position comes from currentStep, so callers pass the current value. Values outside
    /// STEP0 to STEP34 match no case and do nothing.
    /// </summary>
    public void StartStep(TUTORIAL_STEPS step)
    {
        Utils.Log("StartStep: " + step);

        switch (step)
        {
            case TUTORIAL_STEPS.STEP0:
                ActivateBlockerGameplay();
                DeactivateHand();
                break;
            case TUTORIAL_STEPS.STEP1:
                ActivateBlockerGameplay();
                ActivateHand();
                break;
            case TUTORIAL_STEPS.STEP2:
                ActivateBlockerGameplay();
                ActivateHand();
                break;
            case TUTORIAL_STEPS.STEP3:
                ActivateBlockerGameplay();
                // Turns one blocker back off after the full set is on, leaving just that control
                // open for this step. Later cases use the same pattern.
                blockers[deviceType].startGameBlocker.SetActive(false);
                ActivateHand();
                break;
            case TUTORIAL_STEPS.STEP4:
                ActivateBlockerGameplay();
                DeactivateHand();
                break;
            case TUTORIAL_STEPS.STEP5:
                ActivateBlockerGameplay();
                ActivateHand(3);
                break;
            case TUTORIAL_STEPS.STEP6:
                ActivateBlockerGameplay();
                DeactivateHand();
                break;
            case TUTORIAL_STEPS.STEP7:
                ActivateBlockerGameplay();
                ActivateHand(3);
                break;
            case TUTORIAL_STEPS.STEP8:
                ActivateBlockerGameplay();
                blockers[deviceType].quiverBlocker.SetActive(false);
                ActivateHand();
                break;
            case TUTORIAL_STEPS.STEP9:
                ActivateBlockerGameplay();
                ActivateHand();
                break;
            case TUTORIAL_STEPS.STEP10:
                ActivateBlockerGameplay();
                blockers[deviceType].quiverBlocker.SetActive(false);
                DeactivateHand();
                break;
            case TUTORIAL_STEPS.STEP11:
                ActivateBlockerGameplay();
                ActivateHand();
                break;
            case TUTORIAL_STEPS.STEP12:
                ActivateBlockerGameplay();
                // destructBlocker is not in the gameplay set, so the steps that need it toggle it
                // directly; STEP13 turns it off again.
                blockers[deviceType].destructBlocker.SetActive(true);
                ActivateHand();
                break;
            case TUTORIAL_STEPS.STEP13:
                ActivateBlockerGameplay();
                blockers[deviceType].destructBlocker.SetActive(false);
                blockers[deviceType].startGameBlocker.SetActive(false);
                ActivateHand();
                break;
            case TUTORIAL_STEPS.STEP14:
                ActivateBlockerGameplay();
                blockers[deviceType].destructBlocker.SetActive(true);
                blockers[deviceType].quiverBlocker.SetActive(false);
                blockers[deviceType].startGameBlocker.SetActive(false);
                DeactivateHand();
                break;

            case TUTORIAL_STEPS.STEP15:
                // No blocker set is switched on, so every control is usable. STEP17 to STEP20
                // leave the overlays untouched.
                DeactivateBlocker();
                ActivateHand();
                break;
            case TUTORIAL_STEPS.STEP16:
                DeactivateBlocker();
                // Stops any pending delayed activation before scheduling a new one, so only the
                // 0.5 s activation can place the hand.
                DeactivateHand();
                ActivateHand(0.5f);
                break;

            case TUTORIAL_STEPS.STEP17:
                DeactivateHand();
                break;
            case TUTORIAL_STEPS.STEP18:
                ActivateHand();
                break;

            //MENU INVENTORY
            case TUTORIAL_STEPS.STEP19:
                DeactivateHand();
                break;
            case TUTORIAL_STEPS.STEP20:
                ActivateHand();
                break;
            case TUTORIAL_STEPS.STEP21:
                ActivateBlockerMenu();
                blockers[deviceType].inventoryBlocker.SetActive(false);
                DeactivateHand();
                ActivateHand(0.7f);
                break;
            case TUTORIAL_STEPS.STEP22:
                // From this step on, each step clears first. The menu, inventory and equipment
                // sets overlap only in part, and the Activate methods never switch anything off.
                DeactivateBlocker();
                ActivateBlockerInventory();
                DeactivateHand();
                ActivateHand(1f);
                break;
            case TUTORIAL_STEPS.STEP23:
                DeactivateBlocker();
                blockers[deviceType].blocker.SetActive(true);
                blockers[deviceType].closeSelectedItemBlocker.SetActive(true);
                ActivateHand();
                break;
            case TUTORIAL_STEPS.STEP24:
                DeactivateBlocker();
                ActivateBlockerInventory();
                blockers[deviceType].buttonsInventoryBlocker.SetActive(false);
                blockers[deviceType].closeSelectedItemBlocker.SetActive(false);
                ActivateHand();
                break;
            case TUTORIAL_STEPS.STEP25:
                DeactivateBlocker();
                ActivateBlockerInventory();
                blockers[deviceType].backBlocker.SetActive(false);
                ActivateHand();
                break;
            case TUTORIAL_STEPS.STEP26:
                DeactivateBlocker();
                ActivateBlockerMenu();
                blockers[deviceType].levelBlocker.SetActive(false);
                DeactivateHand();
                ActivateHand(1f);
                break;
            case TUTORIAL_STEPS.STEP27:
                DeactivateBlocker();
                ActivateBlockerLevelSelected();
                DeactivateHand();
                ActivateHand(0.2f);
                break;
            case TUTORIAL_STEPS.STEP28:
                DeactivateBlocker();
                ActivateBlockerEquipment();
                DeactivateHand();
                ActivateHand(1f);
                break;
            case TUTORIAL_STEPS.STEP29:
                DeactivateBlocker();
                ActivateBlockerEquipment();
                ActivateHand();
                break;
            case TUTORIAL_STEPS.STEP30:
                DeactivateBlocker();
                ActivateBlockerEquipment();
                blockers[deviceType].bowsBlocker.SetActive(false);
                ActivateHand();
                break;
            case TUTORIAL_STEPS.STEP31:
                DeactivateBlocker();
                ActivateBlockerEquipment();
                ActivateHand();
                break;
            case TUTORIAL_STEPS.STEP32:
                DeactivateBlocker();
                ActivateBlockerEquipment();
                blockers[deviceType].bracersBlocker.SetActive(false);
                ActivateHand();
                break;
            case TUTORIAL_STEPS.STEP33:
                DeactivateBlocker();
                ActivateBlockerEquipment();
                ActivateHand();
                break;
            case TUTORIAL_STEPS.STEP34:
                DeactivateBlocker();
                ActivateBlockerEquipment();
                blockers[deviceType].goToBattleBlocker.SetActive(false);
                ActivateHand();
                break;
        }
    }

    public void FinishStep()
    {
        // Clears the overlays before advancing, so the next StartStep begins with nothing switched
        // on.
        DeactivateBlocker();

        Utils.Log("FinishStep: " + currentStep);

        if (!currentStep.Equals(TUTORIAL_STEPS.STEP34))
        {
            // Follows the enum's integer values, e.g. STEP10 (11) becomes STEP11 (12).
            currentStep = (TUTORIAL_STEPS)((int)currentStep + 1);
        }
        else
        {
            // Only finishing STEP34 ends the main tutorial and notifies both managers.
            currentStep = TUTORIAL_STEPS.COMPLETED;
            DeactivateHand();
            GameManager.instance.TutorialDone();
            QuestManager.instance.TutorialDone();
        }
    }

    // BARRICADE TUTORIAL
    public void StartBarricadeTutorial()
    {
        // Only sets the step; overlays and hand appear when StartStepBarricade is called with it.
        currentStep = TUTORIAL_STEPS.BARRICADE_STEP0;
    }

    public void StartStepBarricade(TUTORIAL_STEPS step)
    {
        Utils.Log("StartStepBarricade: " + currentStep);

        // Uses the same blocker and hand handling as the main steps. Values other than the three
        // barricade steps do nothing here.
        switch (step)
        {
            case TUTORIAL_STEPS.BARRICADE_STEP0:
                ActivateBlockerGameplay();
                DeactivateHand();
                break;
            case TUTORIAL_STEPS.BARRICADE_STEP1:
                ActivateBlockerGameplay();
                ActivateHand();
                break;
            case TUTORIAL_STEPS.BARRICADE_STEP2:
                ActivateBlockerGameplay();
                ActivateHand();
                break;
        }
    }

    public void FinishStepBarricade()
    {
        DeactivateBlocker();

        Utils.Log("FinishStepBarricade: " + currentStep);

        // Walks from BARRICADE_STEP0 to BARRICADE_STEP2 by increment and then completes. Unlike
        // the main tutorial, only GameManager is told.
        if (!currentStep.Equals(TUTORIAL_STEPS.BARRICADE_STEP2))
        {
            currentStep = (TUTORIAL_STEPS)((int)currentStep + 1);
        }
        else
        {
            currentStep = TUTORIAL_STEPS.COMPLETED;
            DeactivateHand();
            GameManager.instance.TutorialBarricadeDone();
        }
    }

    // BRACER TUTORIAL

    public void StartBracerTutorial()
    {
        // Only sets the step; StartStepBracer applies it.
        currentStep = TUTORIAL_STEPS.BRACER_STEP0;
    }

    public void StartStepBracer(TUTORIAL_STEPS step)
    {
        Utils.Log("StartStepBracer: " + currentStep);

        switch (step)
        {
            case TUTORIAL_STEPS.BRACER_STEP0:
                // Shows the hand without any blockers and starts a ten-second timer that finishes
                // the bracer tutorial on its own if FinishStepBracer is not called first.
                ActivateHand();
                DeactivateBracerTutorialDelayed();
                break;
            case TUTORIAL_STEPS.BRACER_STEP1:
                // The second bracer step only hides the hand.
                DeactivateHand();
                break;
        }
    }
    
    public void FinishStepBracer()
    {
        DeactivateBlocker();

        Utils.Log("FinishStepBracer: " + currentStep);

        // Goes straight to COMPLETED from either bracer step, without passing through
        // BRACER_STEP1.
        currentStep = TUTORIAL_STEPS.COMPLETED;
        DeactivateHand();
        GameManager.instance.TutorialBracerDone();

        // Cancelling the pending timer keeps GameManager.TutorialBracerDone from being called a
        // second time once the ten seconds run out.
        if (deactivateBracerRoutine != null)
        {
            StopCoroutine(deactivateBracerRoutine);
        }

    }
    
    private void DeactivateBracerTutorialDelayed()
    {
        // Overwrites the stored routine, and FinishStepBracer stops only the one held here.
        deactivateBracerRoutine = StartCoroutine(WaitForDeactivateBracerTutorial());
    }

    IEnumerator WaitForDeactivateBracerTutorial()
    {
        // Counts scaled time, so the ten seconds pause while Time.timeScale is 0.
        yield return new WaitForSeconds(10f);

        // Does the same completion as FinishStepBracer except for clearing blockers, since the
        // bracer steps switch none on.
        currentStep = TUTORIAL_STEPS.COMPLETED;
        DeactivateHand();
        GameManager.instance.TutorialBracerDone();

    }
    
    
}
