/*
 * Runs a stage as alternating construction and action phases over the configured waves. StartPhase
 * moves the camera, sets currentPhase and raises a static event that this instance subscribed to,
 * so either StartConstruction or StartWave runs. A wave first spawns all its enemies inactive;
 * then a coroutine that polls every 0.2 s activates each enemy once its scheduled time has passed.
 * DecreaseEnemyCounter and CheckEnemiesLeft, called from outside, end the wave through FinishWave,
 * which advances waveIndex and either returns to construction or starts the victory sequence.
 * WaveFailed clears the wave without advancing, so the same wave is played again after
 * construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;
using IxmevoShared;

public class StageInfo : MonoBehaviour
{

    public delegate void OnConstructionPhaseEvent();
    /// <summary>
    /// The event is static, so StartPhase reaches only instances whose OnEnable has run. Raising it
    /// with no subscriber throws NullReferenceException, so StartPhase needs an enabled stage.
    /// </summary>
    public static event OnConstructionPhaseEvent OnConstructionPhaseStarted;

    public delegate void OnActionPhaseEvent();
    public static event OnActionPhaseEvent OnActionPhaseStarted;

    /// <summary>
    /// Set only by StartPhase and read by IsConstruction and IsAction.
    /// </summary>
    public PHASE currentPhase;

    public PathLogic[] paths;
    /// <summary>
    /// Configured in the inspector. waveIndex indexes this array and must be below Length whenever
    /// a wave method runs.
    /// </summary>
    public Wave[] waves;
    /// <summary>
    /// Enemies already launched in the current wave, in launch order.
    /// </summary>
    private List<EnemyInfo> activeEnemies;
    /// <summary>
    /// Enemies spawned but not yet launched; CheckLauncher drains this list into activeEnemies.
    /// </summary>
    private List<EnemyInfo> waveEnemies;
    /// <summary>
    /// Zero-based current wave. Only FinishWave advances it, so a failed wave is replayed.
    /// </summary>
    private int waveIndex;
    private float startWaveTime;
    /// <summary>
    /// Seconds since the launcher coroutine last started, compared against each EnemyInfo.time.
    /// </summary>
    private float currentWaveTime;
    private float tutorialWaveTime;
    /// <summary>
    /// Counts down from the wave's size; CheckEnemiesLeft ends the wave when it reaches zero or
    /// below.
    /// </summary>
    private int enemiesLeft;
    /// <summary>
    /// A single cached wait object reused by every loop of the launcher, so no new object is made
    /// per poll.
    /// </summary>
    private WaitForSeconds deltaCheckLauncher;

    /// <summary>
    /// Kept so that FinishWave, WaveFailed and the tutorial steps can stop or replace the running
    /// launcher.
    /// </summary>
    private Coroutine checkLauncherRoutine;


    [Header("Sounds")]
    public AudioClip constructionMusic;
    public AudioClip actionMusic;
    public AudioClip hornSound;
    private int musicChannel;
    private SoundManager soundManager;

    /// <summary>
    /// Set by WaveFailed so the next StartConstruction does not grant the replayed wave's ectoplasm
    /// a second time; that method clears it again.
    /// </summary>
    private bool waveFailed;

    /// <summary>
    /// Per-wave analytics counters, written to persistent data and zeroed by FinishWave.
    /// </summary>
    public AN_Wave waveAN;

    #region Methods
    // Use this for initialization
    void Awake()
    {
        deltaCheckLauncher = new WaitForSeconds(0.2f);

        activeEnemies = new List<EnemyInfo>();
        waveEnemies = new List<EnemyInfo>();

        // Cached once, so SoundManager.instance must already be set when this component awakes.
        soundManager = SoundManager.instance;

        waveAN = new AN_Wave();
    }

    // Use this for initialization
    void Start()
    {
        // Ectoplasm starts at zero; the first construction phase then adds wave 0's bonus.
        UserManager.instance.SetEctoplasm(0);
        PersistentDataObject.instance.SetInt(INT_PARAMS.missionTotalWaves, waves.Length);
        // Start runs after OnEnable, so the phase handlers are already subscribed when this raises
        // the event.
        StartPhase(PHASE.CONSTRUCTION);
    }

    void OnEnable()
    {
        // Handlers are added on enable and removed on disable, so a disabled or destroyed stage
        // stops reacting to the static events.
        OnActionPhaseStarted += StartWave;
        OnConstructionPhaseStarted += StartConstruction;
    }

    void OnDisable()
    {
        OnActionPhaseStarted -= StartWave;
        OnConstructionPhaseStarted -= StartConstruction;
    }

    public void StartPhase(PHASE phase)
    {

        // The camera move starts before the phase handler runs.
        ChangeCameras(phase);

        currentPhase = phase;

        // Any phase other than CONSTRUCTION is treated as action.
        if (phase.Equals(PHASE.CONSTRUCTION))
        {
            OnConstructionPhaseStarted();
        }
        else
        {
            OnActionPhaseStarted();
        }

    }

    public Boolean IsConstruction()
    {
        return currentPhase.Equals(PHASE.CONSTRUCTION);
    }

    public Boolean IsAction()
    {
        return currentPhase.Equals(PHASE.ACTION);
    }

    void StartConstruction()
    {
        Utils.Log("StageInfo StartConstruction");
        if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP10))
        {
            PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.ApareceConstruyeTorres_1);
            AnalyticsManager.instance.FtueStepEvent(false, false, false);
        }

        // At stage start or after a won wave, this records the current ectoplasm, adds the coming
        // wave's bonus and records the new total. After a failure it is skipped, because the
        // construction phase before that wave already granted the bonus.
        if (!waveFailed) { 
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionWaveBuildingMaterials, UserManager.instance.GetEctoplasm());
            // A wave with zero or negative ectoplasm grants nothing and plays no effect.
            if (waves[waveIndex].ectoplasm > 0) {
                if (!LevelSettings.instance.characterController.HasDarkIronBow())
                {
                    UserManager.instance.ModifyEctoplasm(waves[waveIndex].ectoplasm);
                }
                else
                {
                    // With the dark iron bow the bonus is scaled by 1.25 and rounded half to even.
                    // For example, 10 gives 12.5, which rounds to 12, while 30 gives 37.5, which
                    // rounds to 38.
                    UserManager.instance.ModifyEctoplasm(Mathf.RoundToInt(waves[waveIndex].ectoplasm * 1.25f));
                }
                LevelSettings.instance.guiManager.EctoplasmFX.Play();
            }
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionWaveBuildingMaterialsAvailable, UserManager.instance.GetEctoplasm());
        }

        UserManager.instance.UpdateSelectedArrowsWave();

        // Cleared after the check, so only the single construction phase right after a failure
        // skips the grant.
        waveFailed = false;

        //Launch Construction Music
        
        soundManager.PlayMusic(constructionMusic, true, 1f);
    }

    void StartWave()
    {
        //Play Sound and Launch Action Music
        soundManager.PlayClip(hornSound, false);
        soundManager.StopMusic();
        // The action music begins 2 s after the horn, through a coroutine owned by this component.
        StartCoroutine(soundManager.PlayMusicDelayed(actionMusic, 2f, true, 1f));

        // The per-wave stats are written before enemies are spawned; the army size comes from the
        // configured list.
        UpdateWaveData();

        LevelSettings.instance.guiManager.UpdateWaves(waveIndex + 1, waves.Length);
        LevelSettings.instance.guiManager.ShowActionUI();
        // The READY message's callback chains the GO message.
        LevelSettings.instance.messageManager.ShowMessage(MESSAGE_TYPE.READY, delegate ()
        {
            LevelSettings.instance.messageManager.NextMessageAction(MESSAGE_TYPE.GO);
        });
        // Enemies must exist before the launcher starts. StartCoroutine runs the first poll at
        // once, so enemies scheduled at time 0 launch in this same call.
        PrepareWave();
        checkLauncherRoutine = StartCoroutine(WaitForCheckLauncher());

        AnalyticsManager.instance.WaveStarted();
    }

    void PrepareWave()
    {
        // This refers to the configured list itself, so the enemyScript set here is what
        // FinishWave and WaveFailed later read through waves[waveIndex].enemyList.
        List<EnemyInfo> wave = waves[waveIndex].enemyList;
        enemiesLeft = 0;

        if (GameManager.instance.tutorialDone && !GameManager.instance.ftueDone)
        {
            // The analytics total is counted only after the tutorial is done and while the FTUE is
            // not.
            waveAN.zombiesTotales = wave.Count;
        }

        //Instantiate all waveEnemies
        for (int i = 0; i < wave.Count; i++)
        {
            // Each entry gets a fresh instance of its element prefab, kept inactive until
            // LaunchEnemy. The prefab must carry an EnemyController.
            EnemyController enemyBase = Instantiate(ElementsStore.instance.GetElement(wave[i].enemy)).GetComponent<EnemyController>();
            wave[i].enemyScript = enemyBase;
            wave[i].enemyScript.gameObject.SetActive(false);
            // The same EnemyInfo objects are added, not copies, so removing them from waveEnemies
            // leaves the wave's list intact.
            waveEnemies.Add(wave[i]);
            // Ends equal to the list size; for example, 5 entries leave enemiesLeft at 5.
            enemiesLeft++;
        }
    }

    void FinishWave()
    {
        //Antes de pasar al prox frame, cambiar los valores de zombiesTotales, zombiesMatadosConFlecha y flechasFallidas
        if (GameManager.instance.tutorialDone && !GameManager.instance.ftueDone)
        {
            PersistentDataObject.instance.SetInt(INT_PARAMS.zombiesMatadosConFlecha, waveAN.zombiesMatadosConFlecha);
            PersistentDataObject.instance.SetInt(INT_PARAMS.zombiesTotales, waveAN.zombiesTotales);
            PersistentDataObject.instance.SetInt(INT_PARAMS.flechasFallidas, waveAN.flechasFallidas);
            
            waveAN.zombiesMatadosConFlecha = 0;
            waveAN.zombiesTotales = 0;
            waveAN.flechasFallidas = 0;

            // The GO steps 4, 5 and 6 move to the end-of-wave steps 1_1, 1_2 and 1_3.
            if(PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.ApareceGo_4))
            {
                PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.TerminaOleada_1_1);
                AnalyticsManager.instance.FtueStepEvent(false, false, true);
            }
            else if (PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.ApareceGo_5))
            {
                PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.TerminaOleada_1_2);
                AnalyticsManager.instance.FtueStepEvent(false, false, true);
            }
            else if (PersistentDataObject.instance.GetFtueStep().Equals(FTUE_STEP_NAME.ApareceGo_6))
            {
                PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.TerminaOleada_1_3);
                AnalyticsManager.instance.FtueStepEvent(false, false, true);
            }
            
        }

        // The launcher is stopped first so later polls never reach enemies that are being
        // destroyed.
        if (checkLauncherRoutine != null)
            StopCoroutine(checkLauncherRoutine);

        foreach (EnemyInfo enemy in waves[waveIndex].enemyList)
        {
            // Enemies never launched are still inactive and are destroyed now. Active ones are
            // left to WaitForDestroyEnemy, which removes each once something deactivates it.
            if (!enemy.enemyScript.gameObject.activeSelf) {
                Destroy(enemy.enemyScript.gameObject);
            } else {
                StartCoroutine(WaitForDestroyEnemy(enemy.enemyScript.gameObject));
            }
        }

        activeEnemies.Clear();
        waveEnemies.Clear();
        // Only a won wave advances the index.
        waveIndex++;

        AnalyticsManager.instance.WaveSuccess();

        // For example, with 3 waves, finishing index 2 makes waveIndex 3, which is not below
        // Length, so the victory sequence starts instead of another construction phase.
        if (waveIndex < waves.Length)
        {
            StartPhase(PHASE.CONSTRUCTION);
        }
        else
        {
            StartCoroutine(WaitForVictory());
        }

    }

    public void WaveFailed()
    {
        waveFailed = true;

        if (checkLauncherRoutine != null)
            StopCoroutine(checkLauncherRoutine);

        // Every spawned enemy of the wave is destroyed at once, whether it was active or not.
        foreach (EnemyInfo enemy in waves[waveIndex].enemyList)
        {
            if (enemy != null)
                Destroy(enemy.enemyScript.gameObject);
        }

        activeEnemies.Clear();
        waveEnemies.Clear();

        // waveIndex is not advanced, so the next construction phase leads into the same wave
        // again.
        UserManager.instance.RecoverEctoplasmWave();
        UserManager.instance.RecoverSelectedArrowsWave();

        AnalyticsManager.instance.WaveFailed();

        if (waveIndex < waves.Length)
        {
            StartPhase(PHASE.CONSTRUCTION);
        }
    }

    IEnumerator WaitForDestroyEnemy(GameObject enemy)
    {
        WaitForEndOfFrame frameEnd = new WaitForEndOfFrame();
        // Checks once at each frame end until the enemy is inactive, then destroys it. An enemy
        // that stays active is never destroyed here.
        while (enemy.activeSelf)
        {
            yield return frameEnd;
        }
        Destroy(enemy);
    }

    IEnumerator WaitForVictory()
    {
        // A 2 s pause comes before the character switches to WIN and the victory panel appears.
        yield return new WaitForSeconds(2f);
        //Launch Victory Sequence
        Utils.Log("Level Completed");
        LevelSettings.instance.characterController.ChangeState(CHARACTER_STATE.WIN);
        LevelSettings.instance.guiManager.ActivateVictoryPanel();
    }
    #endregion

    #region WavesMethods
    IEnumerator WaitForCheckLauncher()
    {
        // The time base resets on each start. After a tutorial restart, an enemy with time 3
        // launches 3 s after that restart, not 3 s after the wave began.
        startWaveTime = Time.time;
        // The loop never ends on its own; only StopCoroutine through checkLauncherRoutine ends it.
        while (true)
        {
            currentWaveTime = Time.time - startWaveTime;
            // The first check runs before the first 0.2 s wait.
            CheckLauncher();
            yield return deltaCheckLauncher;
        }
    }

    void CheckLauncher()
    {
        // Nothing launches while the character is dead, but the clock keeps running, so enemies
        // that are overdue launch on the first poll once it is no longer dead.
        if (!LevelSettings.instance.characterController.IsDead())
        {
            for (int i = 0; i < waveEnemies.Count; i++)
            {
                if (currentWaveTime >= waveEnemies[i].time)
                {
                    // LaunchEnemy removes this entry, so the next entry moves into slot i and the
                    // loop steps past it. For example, two entries both due at time 0 launch on
                    // two polls 0.2 s apart.
                    LaunchEnemy(waveEnemies[i]);
                    // In tutorial steps 4 to 7, launching the head of the list stops the launcher,
                    // so only one enemy goes out until DecreaseEnemyCounter restarts it.
                    if(i == 0)
                    {
                        if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP4) ||
                        TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP5) ||
                        TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP6) ||
                        TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP7))
                        {    
                            StopCoroutine(checkLauncherRoutine);
                            // LaunchEnemy moved the launched enemy from waveEnemies to the end of activeEnemies.
                            tutorialWaveTime = activeEnemies[activeEnemies.Count - 1].time;
                            // Setting i to Count ends the loop after the launcher is stopped.
                            i = waveEnemies.Count;
                        }
                    }
                }
            }
        }
    }

    void LaunchEnemy(EnemyInfo enemy)
    {
        Utils.Log("Launch: " + enemy.enemy);
        Utils.Log("WaveEnemiesLeft: " + waveEnemies.Count);
        Utils.Log("ActiveEnemies: " + activeEnemies.Count);
        activeEnemies.Add(enemy);
        waveEnemies.Remove(enemy);
        Utils.Log("WaveEnemiesLeft: " + waveEnemies.Count);
        Utils.Log("ActiveEnemies: " + activeEnemies.Count);
        // pathIndex must be a valid index into paths. The path is assigned before activation, so
        // the enemy has it when it becomes active.
        enemy.enemyScript.selectedPath = paths[enemy.pathIndex];
        enemy.enemyScript.gameObject.SetActive(true);
    }

    public void DecreaseEnemyCounter()
    {
        // Each kill adds one skull while the skulls chest is active and not yet completed.
        if (!SkullsChestManager.instance.isCompleted && SkullsChestManager.instance.isActive)
        {
            SkullsChestManager.instance.AddSkulls(1);
        }

        // This only decrements; CheckEnemiesLeft must be called separately to end the wave.
        enemiesLeft--;

        // In tutorial steps 4 or 5, a kill resets the tries counter, moves to step 6 and starts a
        // new launcher with a fresh clock.
        if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP4) || TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP5))
        {
            LevelSettings.instance.characterController.tutorialTries = 0;
            PersistentDataObject.instance.SetInt(INT_PARAMS.intentos, LevelSettings.instance.characterController.tutorialTries);
            TutorialManager.instance.FinishStep();
            TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP6);
            checkLauncherRoutine = StartCoroutine(WaitForCheckLauncher());
        } else
        {
            // Step 9 moves to step 10 the same way. StartConstruction then records an FTUE step
            // while step 10 is current.
            if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP9))
            {
                LevelSettings.instance.characterController.tutorialTries = 0;
                PersistentDataObject.instance.SetInt(INT_PARAMS.intentos, LevelSettings.instance.characterController.tutorialTries);
                TutorialManager.instance.FinishStep();
                TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP10);
                checkLauncherRoutine = StartCoroutine(WaitForCheckLauncher());
            }
        }
    }

    public void CheckEnemiesLeft()
    {
        // The test is zero or below, so an extra decrement still ends the wave.
        if (enemiesLeft <= 0)
        {
            FinishWave();
        }
    }

    public void ChangeCameras(PHASE phase)
    {
        if (phase.Equals(PHASE.CONSTRUCTION))
        {
            // Every device type other than TABLET uses the iphone anchors, and tablets use the
            // ipad ones; construction and action each have their own pair.
            if (!GameManager.instance.deviceType.Equals(DEVICE_TYPE.TABLET)) {
                Utils.InterpolateTransform(LevelSettings.instance.gameCamera.gameObject, LevelSettings.instance.characterPos.iphoneConstructionPos.position, LevelSettings.instance.characterPos.iphoneConstructionPos.eulerAngles, 1f);
            }
            else {
                Utils.InterpolateTransform(LevelSettings.instance.gameCamera.gameObject, LevelSettings.instance.characterPos.ipadConstructionPos.position, LevelSettings.instance.characterPos.ipadConstructionPos.eulerAngles, 1f);
            }
        }
        else
        {
            if (!GameManager.instance.deviceType.Equals(DEVICE_TYPE.TABLET))
            {
                Utils.InterpolateTransform(LevelSettings.instance.gameCamera.gameObject, LevelSettings.instance.characterPos.iphonePos.position, LevelSettings.instance.characterPos.iphonePos.eulerAngles, 1f);
            }
            else
            {
                Utils.InterpolateTransform(LevelSettings.instance.gameCamera.gameObject, LevelSettings.instance.characterPos.ipadPos.position, LevelSettings.instance.characterPos.ipadPos.eulerAngles, 1f);
            }
        }
    }
    #endregion

    void ResetWavePersistentData()
    {
        // Zeroes the per-wave counters for shots, basic arrows, bracer, hits and skullshots before
        // each wave.
        LevelSettings.instance.characterController.ResetWaveParams();
        PersistentDataObject.instance.SetInt(INT_PARAMS.missionWaveShots, 0);
        PersistentDataObject.instance.SetInt(INT_PARAMS.missionWaveBasicArrows, 0);
        PersistentDataObject.instance.SetInt(INT_PARAMS.missionWaveBracer, 0);
        PersistentDataObject.instance.SetInt(INT_PARAMS.missionWaveHits, 0);
        PersistentDataObject.instance.SetInt(INT_PARAMS.missionWaveSkullshots, 0);
    }

    void UpdateWaveData()
    {
        ResetWavePersistentData();
        // Wave numbers are saved one-based, so waveIndex 0 is stored as 1.
        PersistentDataObject.instance.SetInt(INT_PARAMS.missionWave, waveIndex + 1);
        PersistentDataObject.instance.SetInt(INT_PARAMS.missionLastWave, waveIndex + 1);
        PersistentDataObject.instance.SetInt(INT_PARAMS.missionWaveEnemyArmySize, waves[waveIndex].enemyList.Count);
        PersistentDataObject.instance.SetInt(INT_PARAMS.missionWaveBuildingMaterialsSpare, UserManager.instance.GetEctoplasm());
        // Index 0 has no case, so only selected arrows at indices 1 to 5 are recorded. For
        // example, with 4 selected arrows, slots 1, 2 and 3 are saved.
        for (int i = 0; i < UserManager.instance.selectedArrows.Count; ++i)
        {
            switch(i)
            {
                case 1:
                    PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot1StartWaveAmount, UserManager.instance.selectedArrows[i].amount);
                    break;
                case 2:
                    PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot2StartWaveAmount, UserManager.instance.selectedArrows[i].amount);
                    break;
                case 3:
                    PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot3StartWaveAmount, UserManager.instance.selectedArrows[i].amount);
                    break;
                case 4:
                    PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot4StartWaveAmount, UserManager.instance.selectedArrows[i].amount);
                    break;
                case 5:
                    PersistentDataObject.instance.SetInt(INT_PARAMS.missionQuiverSlot5StartWaveAmount, UserManager.instance.selectedArrows[i].amount);
                    break;
                default:
                    break;
            }
        }
    }

    #region Classes
    [Serializable]
    public class EnemyInfo
    {
        public ELEMENT_TYPE enemy;
        public float time;
        public int pathIndex;
        [HideInInspector]
        public EnemyController enemyScript;
    }

    [Serializable]
    public class Wave
    {
        public List<EnemyInfo> enemyList;
        public int ectoplasm;
    }

    public class PathEnemyInfo
    {
        public Transform wpInit;
        public Transform wpFinish;
        public int wpIndex = 1;
        public float step;
        public float totalDistance;
        public float wpDistance;
        public Transform[] miniPath = new Transform[2];
    };

    public void ForceVictory()
    {
        StartCoroutine(WaitForVictory());
    }

    #region Analytics
    /// <summary>
    /// Counters that FinishWave saves to persistent data and then zeroes.
    /// </summary>
    public class AN_Wave
    {
        public int zombiesMatadosConFlecha;
        public int zombiesTotales;
        public int flechasFallidas;
    }

    #endregion
    #endregion
}
