/*
 * Drives the player archer. On its first enable it builds the selected bow and bracer, plus one
 * arrow pool per selected arrow type. After that, a state machine in ChangeState plays sounds,
 * nocks or fires arrows and passes each accepted state to the animation controller.
 * GameManager.OnUpdate calls DoUpdate, which grows a tension timer during a draw, and the
 * EvaluateReticle coroutine started on TENSING uses that timer to move the reticle and store the
 * rectangle ShootArrow aims at. Pause, unpause and construction-phase events force WAIT or READY,
 * and shot, hit and bracer counters go to PersistentDataObject with per-wave copies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FenvotiaPool;

public class CharacterController : MonoBehaviour
{
    /// <summary>
    /// Only ChangeState assigns this, storing the prior value in previousState first.
    /// </summary>
    public CHARACTER_STATE currentState;
    CHARACTER_STATE previousState;

    public CharacterAnimationController animationController;

    GameObject bow;
    public Transform bowParent;

    [HideInInspector]
    public Bow bowScript;

    GameObject bracer;
    public Transform bracerParent;

    [HideInInspector]
    public Bracer bracerScript;

    public GameObject bracerParticles;

    GameObject activeArrow;
    public Transform arrowParent;

    Arrow arrowScript;

    /// <summary>
    /// Normalized screen aim point, (0.5, 0.5) being the centre; its y is flipped before it is used
    /// as a screen point.
    /// </summary>
    [HideInInspector]
    public Vector2 offsetPointer = new Vector2(0.5f, 0.5f);

    /// <summary>
    /// Reticle rectangle in reference-resolution units, refreshed every frame of a draw by
    /// EvaluateReticle; ShootArrow aims at its centre.
    /// </summary>
    Rect recPointer;

    /// <summary>
    /// Pools are added in the order of UserManager.selectedArrows, so arrowIndex addresses the
    /// pools, the selected arrows and the GUI items alike.
    /// </summary>
    public List<Pool<Arrow>> arrowPools;
    public int poolSize = 5;

    /// <summary>
    /// Index 0 is the basic arrow: it is the fallback when a type runs out, and its shots are not
    /// deducted from UserManager.
    /// </summary>
    [HideInInspector]
    public int arrowIndex = 0;

    Vector3 positionThrowArrow = Vector3.zero;

    /// <summary>
    /// The timer runs from 0 to timeTense; limitTenseTime is the fraction of timeTense at which
    /// TENSING becomes SHOT_PREPARED (2 s × 0.5 = 1 s by default).
    /// </summary>
    float currentTenseTime = 0;
    public float timeTense = 2f;
    float offsetThrowArrow = 0;
    float limitTenseTime = 0.5f;

    [Header("Sounds")]
    public AudioClip bracerSound;
    public AudioClip startTensingSound;
    public AudioClip[] tensingSounds;
    public AudioClip[] getDamageSounds;
    SoundManager soundManager;
    int tensingSoundChannel;

    Coroutine evaluateReticleCoroutine;

    /// <summary>
    /// True from TENSE until WAIT, READY or DISTENSE clears it.
    /// </summary>
    bool preparedToTense = false;

    public delegate void OnCharacterDeadEvent();
    public static event OnCharacterDeadEvent OnCharacterDead;

    [HideInInspector]
    public int tutorialTries = 0;

    /// <summary>
    /// Totals for this component's lifetime and wave copies; each increment is written straight to
    /// PersistentDataObject.
    /// </summary>
    int shots = 0;
    int waveShots = 0;
    int basicArrowsShots = 0;
    int waveBasicArrowsShots = 0;
    int bracerUses = 0;
    int waveBracerUses = 0;

    [HideInInspector]
    public int hits = 0;
    [HideInInspector]
    public int waveHits = 0;

    [HideInInspector]
    public int skullshots = 0;
    [HideInInspector]
    public int waveSkullshots = 0;

    /// <summary>
    /// Set only by GetDamage; once true, ChangeState and DoUpdate ignore every call.
    /// </summary>
    [HideInInspector]
    public bool dead = false;

	/// <summary>
	/// Runs before OnEnable, so the pool list exists before StartArrows fills it.
	/// </summary>
	private void Awake()	{

		soundManager = SoundManager.instance;
        arrowPools = new List<Pool<Arrow>>();

	}

    private void OnEnable()
    {
        // Construction phase and pause put the archer in WAIT, unpause in READY; OnDisable removes
        // these same four handlers.
        StageInfo.OnConstructionPhaseStarted += RelaxCharacter;
        GameManager.OnPause += RelaxCharacter;
        GameManager.OnUnPause += PrepareCharacter;
        GameManager.OnUpdate += DoUpdate;

        // Equipment and arrows are read from UserManager selections here, on the first enable only
        // (a later one keeps them), so UserManager.instance and LevelSettings.instance must
        // already exist when this object is first enabled.
        if (bow != null) return;
        StartBow();
        StartBracer();
        StartArrows();
    }

    private void OnDisable()
    {
        soundManager.StopChannel(tensingSoundChannel);

        StageInfo.OnConstructionPhaseStarted -= RelaxCharacter;
        GameManager.OnPause -= RelaxCharacter;
        GameManager.OnUnPause -= PrepareCharacter;
        GameManager.OnUpdate -= DoUpdate;
    }

    /// <summary>
    /// Example with timeTense 2: TENSING adds frame time until the timer passes 1 s, then on the
    /// next frame adds once more and switches to SHOT_PREPARED, which keeps adding until it clamps
    /// at 2 s; IDLE_TENSE holds the timer at 0.
    /// </summary>
    void DoUpdate()
    {
        if (!IsDead())
        {
            if (currentState.Equals(CHARACTER_STATE.TENSING))
            {
                if (currentTenseTime < timeTense * limitTenseTime)
                {
                    currentTenseTime += Time.deltaTime;
                }
                else if (currentTenseTime > timeTense * limitTenseTime)
                {
                    currentTenseTime += Time.deltaTime;
                    ChangeState(CHARACTER_STATE.SHOT_PREPARED);
                }
            }
            else if (currentState.Equals(CHARACTER_STATE.SHOT_PREPARED))
            {
                if (currentTenseTime < timeTense)
                {
                    currentTenseTime += Time.deltaTime;
                }
                else
                {
                    currentTenseTime = timeTense;
                }
            }
            else if (currentState.Equals(CHARACTER_STATE.IDLE_TENSE))
            {
                currentTenseTime = 0;
            }
        }
    }

    /// <summary>
    /// Repeats the equipment and arrow setup after a 0.1 s delay.
    /// </summary>
    IEnumerator WaitToPrepareCharacter()
    {
        yield return new WaitForSeconds(0.1f);

        StartBow();
        StartBracer();
        StartArrows();

    }

    void StartBow()
    {
        Utils.Log("StartBow1" + UserManager.instance);
        Utils.Log("StartBow2" + UserManager.instance.bows.Count);
        SetBow(UserManager.instance.bows[UserManager.instance.GetSelectedBow()]);

        Utils.Log("StartBow3");
    }

    void StartBracer()
    {
        // The GUI gets the bracer prefab, while the character gets its own instance of it.
        LevelSettings.instance.guiManager.SetBracer(UserManager.instance.bracers[UserManager.instance.GetSelectedBracer()]);

        SetBracer(UserManager.instance.bracers[UserManager.instance.GetSelectedBracer()]);
    }

    void StartArrows()
    {
        // For each selected arrow, the amount is copied from the inventory entry of the same type
        // (the last match wins), shown in the GUI, and a pool built, so pool i matches selected
        // arrow i.
        for (int i = 0; i < UserManager.instance.selectedArrows.Count; i++)
        {
            for (int j = 0; j < UserManager.instance.arrows.Count; j++)
            {
                if (UserManager.instance.selectedArrows[i].arrow.type.Equals(UserManager.instance.arrows[j].arrow.type))
                {
                    UserManager.instance.selectedArrows[i].amount = UserManager.instance.arrows[j].amount;
                }
            }

            LevelSettings.instance.guiManager.AddItem(UserManager.instance.selectedArrows[i].arrow.GetComponent<ItemInfo>(), UserManager.instance.selectedArrows[i].amount);

            CreateArrowPool(UserManager.instance.selectedArrows[i].arrow);

        }

        // activeArrow is still null here, so ChangeArrow only nocks arrow 0.
        ChangeArrow(0);
    }

    public void SetBracer(Bracer bracerPrefab)
    {
        bracer = Instantiate(bracerPrefab.gameObject, bracerParent);
        bracerScript = bracer.GetComponent<Bracer>();
    }

    public void SetBow(Bow bowPrefab)
    {

        bow = Instantiate(bowPrefab.gameObject, bowParent);

        bowScript = bow.GetComponent<Bow>();
        // Bow animations play on this instance through the animation controller.
        animationController.bowAnim = bow.GetComponent<Animation>();

    }

    public void ChangeState(CHARACTER_STATE state)
    {
        // Once dead is set, every transition is dropped, including the animation update.
        if (!IsDead())
        {

            Utils.Log("CharacterState: " + state);

            previousState = currentState;
            currentState = state;

            switch (state)
            {
                // Leaving a draw (WAIT, READY, DISTENSE) silences the tensing channel and clears
                // preparedToTense.
                case CHARACTER_STATE.WAIT:
                    soundManager.StopChannel(tensingSoundChannel);
                    preparedToTense = false;
                    break;
                case CHARACTER_STATE.READY:
                    soundManager.StopChannel(tensingSoundChannel);
                    preparedToTense = false;
                    break;
                case CHARACTER_STATE.TENSE:
                    soundManager.PlayClip(startTensingSound, false);
                    preparedToTense = true;

                    break;
                case CHARACTER_STATE.IDLE_TENSE:
                    break;
                case CHARACTER_STATE.DISTENSE:
                    soundManager.StopChannel(tensingSoundChannel);
                    preparedToTense = false;
                    break;
                case CHARACTER_STATE.TENSING:
                    // The loop runs until IsPreparingShot is false, then zeroes the tension timer.
                    evaluateReticleCoroutine = StartCoroutine(EvaluateReticle());
                    if (GameManager.instance.tutorialDone)
                    {
                        tensingSoundChannel = -1; //lo volvemos a poner a -1, por si venimos de DISTENSE.
                    }
                    break;
                case CHARACTER_STATE.SHOT_PREPARED:
                    break;
                case CHARACTER_STATE.SHOT:
                    soundManager.StopChannel(tensingSoundChannel);
                    // ShootArrow runs inside this call, before EvaluateReticle's next end-of-frame
                    // check sees the change, so the last reticle rectangle and the tension timer
                    // are still intact.
                    ShootArrow();
                    break;
                case CHARACTER_STATE.PUT_DOWN_ARROW: //hay que ejecutar esto despues de disparar 
                    // Another arrow of the same type is nocked while any remain; otherwise the
                    // basic arrow at index 0 is used.
                    if (UserManager.instance.selectedArrows[arrowIndex].amount > 0)
                    {
                        Utils.Log("PutDownArrow1");
                        CreateArrow();
                    }
                    else
                    {
                        Utils.Log("PutDownArrow2");
                        ChangeArrow(0);
                    }
                    break;
                case CHARACTER_STATE.DEAD:
                    soundManager.StopChannel(tensingSoundChannel);
                    break;
                case CHARACTER_STATE.WIN:
                    soundManager.StopChannel(tensingSoundChannel);
                    break;
            }

            animationController.ChangeState(state);
        }
    }

    public bool IsPreparingShot()
    {
        // These four states make up a draw; EvaluateReticle keeps running while any of them holds.
        return currentState.Equals(CHARACTER_STATE.TENSE)
           || currentState.Equals(CHARACTER_STATE.SHOT_PREPARED)
           || currentState.Equals(CHARACTER_STATE.TENSING)
           || currentState.Equals(CHARACTER_STATE.IDLE_TENSE);

    }

    public bool IsDead()
    {
        return dead;
    }

    public bool HasWin()
    {
        return currentState.Equals(CHARACTER_STATE.WIN);
    }

    /// <summary>
    /// These checks read the instantiated bow's type, so SetBow must have run first.
    /// </summary>
    public bool HasHunterBow()
    {
        return bowScript.type.Equals(ELEMENT_TYPE.BOW_HUNTER);
    }

    public bool HasBoneCrusherBow()
    {
        return bowScript.type.Equals(ELEMENT_TYPE.BOW_BONE_CRUSHER);
    }

    public bool HasElvenBow()
    {
        return bowScript.type.Equals(ELEMENT_TYPE.BOW_ELVEN);
    }

    public bool HasMithrilBow()
    {
        return bowScript.type.Equals(ELEMENT_TYPE.BOW_MITHRIL);
    }

    public bool HasDarkIronBow()
    {
        return bowScript.type.Equals(ELEMENT_TYPE.BOW_DARK_IRON);
    }

    public bool HasGoblinBow()
    {
        return bowScript.type.Equals(ELEMENT_TYPE.BOW_GOBLIN);
    }

    public bool HasDarkElvenBow()
    {
        return bowScript.type.Equals(ELEMENT_TYPE.BOW_DARK_ELVEN);
    }

    public bool HasGuardianBow()
    {
        return bowScript.type.Equals(ELEMENT_TYPE.BOW_GUARDIAN);
    }

    public bool HasDragonBow()
    {
        return bowScript.type.Equals(ELEMENT_TYPE.BOW_DRAGON);
    }

    public bool HasHorusBow()
    {
        return bowScript.type.Equals(ELEMENT_TYPE.BOW_HORUS);
    }

    public bool HasGoblinBracer()
    {
        return bracerScript.type.Equals(ELEMENT_TYPE.BRACER_GOBLIN);
    }

    public bool HasElvenBracer()
    {
        return bracerScript.type.Equals(ELEMENT_TYPE.BRACER_ELVEN);
    }

    public void CreateArrowPool(Arrow arrow)
    {
        Utils.Log("CreateArrowPool");

        // The template is a hidden instance under arrowParent; the pool hands out arrows from it
        // and is sized to poolSize.
        GameObject templateObject = Instantiate(arrow.gameObject, arrowParent);
        Arrow template = templateObject.GetComponent<Arrow>();
        templateObject.SetActive(false);

        arrowPools.Add(new Pool<Arrow>(template));
        arrowPools[arrowPools.Count - 1].SetSize(poolSize);
    }

    public void ChangeArrow(int index)
    {
        Utils.Log("ChangeArrow");

        // A nocked arrow goes back to its pool and is hidden, but one already flying is left
        // alone; the GUI gets the old and new index before arrowIndex changes.
        if (activeArrow != null && !arrowScript.IsFlying())
        {
            arrowPools[arrowIndex].Release(arrowScript);
            activeArrow.SetActive(false);
        }

        LevelSettings.instance.guiManager.SelectItem(arrowIndex, index);
        arrowIndex = index;

        CreateArrow();
    }

    public void CreateArrow()
    {
        Utils.Log("CreateArrow1");
        Arrow arrow = arrowPools[arrowIndex].Take(true);
        // poolIndex records which pool the arrow came from; the arrow then sits at arrowParent's
        // origin, turned 180° about Y.
        arrow.poolIndex = arrowIndex;

        arrow.transform.parent = arrowParent;
        arrow.transform.localPosition = Vector3.zero;
        arrow.transform.localEulerAngles = new Vector3(0, 180, 0);
        arrowScript = arrow.GetComponent<Arrow>();
        activeArrow = arrow.gameObject;

        Utils.Log("CreateArrow2");
        Utils.Log("ArrowIndex: " + arrowIndex);

        activeArrow.SetActive(true);
    }

    void ShootArrow()
    {
        // Tutorial tries are counted only on steps 4, 5 and 9.
        if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP4) ||
           TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP5) ||
            TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP9))
        {
            PersistentDataObject.instance.SetInt(INT_PARAMS.intentos, ++tutorialTries);
        }
        PersistentDataObject.instance.SetInt(INT_PARAMS.missionShots, ++shots);
        PersistentDataObject.instance.SetInt(INT_PARAMS.missionWaveShots, ++waveShots);

        // The rectangle's width shrinks to 0 at full tension, so only then does its centre sit
        // exactly on the pointer; y is flipped against the reference height, and z = 30 sets the
        // depth in front of the game camera.
        Vector3 position = recPointer.center;

        position.y = LevelSettings.instance.guiManager.referenceResolution.y - position.y;
        position.z = 30f;
        positionThrowArrow = LevelSettings.instance.gameCamera.ScreenToWorldPoint(position);

        if (activeArrow.activeSelf)
        {
            ThrowArrow();
        }
    }

    public void ThrowArrow()
    {
        arrowScript.ThrowAction();

        // Arrows above index 0 use up stock in UserManager; basic arrows only feed the mission
        // counters.
        if (arrowIndex > 0)
        {
            UserManager.instance.DecreaseArrowAmount(arrowIndex);

        }
        else
        {
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionBasicArrows, ++basicArrowsShots);
            PersistentDataObject.instance.SetInt(INT_PARAMS.missionWaveBasicArrows, ++waveBasicArrowsShots);
        }

    }

    public float GetForceThrowArrow()
    {
        return bowScript.velocityArrow;
    }

    public Vector3 GetPositionArrow()
    {
        return positionThrowArrow;
    }

    public float GetOffsetThrowArrow()
    {
        // Example: 1.5 s into a 2 s timeTense gives 0.75; the value reaches 1 once SHOT_PREPARED
        // clamps the timer.
        offsetThrowArrow = (currentTenseTime / timeTense);
        return offsetThrowArrow;
    }

    IEnumerator EvaluateReticle()
    {
        // The bow's modifier rewrites the pointer once per draw, and the result carries over to
        // later draws.
        offsetPointer = bowScript.bowShowModify.updateBowModify(offsetPointer);

        while (IsPreparingShot())
        {

            LevelSettings.instance.guiManager.characterReticle.UpdatePosition(currentTenseTime, timeTense, offsetPointer);

            recPointer = LevelSettings.instance.guiManager.characterReticle.CurrentRectPointer;

            yield return new WaitForEndOfFrame();
        }

        currentTenseTime = 0;

        LevelSettings.instance.guiManager.characterReticle.DisableReticle();
    }

    public void UseBracerSkill()
    {
        // Needs a living archer in the action phase and any state but WAIT; counters and GUI
        // update only if the bracer reports activation.
        if (!IsDead() && LevelSettings.instance.stageInfo.IsAction() && IsPlayerPrepared())
        {
            Utils.Log("Use Bracer Skill");

            if (bracerScript.ActiveSkills())
            {
                SoundManager.instance.PlayClip(bracerSound, false);
                PersistentDataObject.instance.SetInt(INT_PARAMS.missionBracer, ++bracerUses);
                PersistentDataObject.instance.SetInt(INT_PARAMS.missionWaveBracer, ++waveBracerUses);

                if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.BRACER_STEP0))
                {
                    TutorialManager.instance.FinishStepBracer();
                }

                LevelSettings.instance.guiManager.SkillActivated();

            }
        }
    }

    public void RelaxCharacter()
    {
        soundManager.StopChannel(tensingSoundChannel);
        ChangeState(CHARACTER_STATE.WAIT);
    }

    private void PrepareCharacter()
    {
        soundManager.StopChannel(tensingSoundChannel);
        ChangeState(CHARACTER_STATE.READY);
    }

    public bool IsPlayerPrepared()
    {
        // Only WAIT counts as unprepared; READY and every draw or shot state count as prepared.
        return !currentState.Equals(CHARACTER_STATE.WAIT);
    }

    public bool IsPreparedToTense()
    {
        return preparedToTense;
    }

    public void GetDamage(int projectile, string enemyName)
    {
        if (!IsDead())
        {
            // Stored as enemy name and projectile joined by a hyphen, e.g. "Orc" with projectile 2
            // gives "Orc-2".
            PersistentDataObject.instance.SetString(STRING_PARAMS.terminationReason, enemyName + "-" + projectile);

            soundManager.PlayClip(getDamageSounds[Random.Range(0, getDamageSounds.Length)], false);
            // This must come before dead is set, or ChangeState would ignore DEAD and the
            // animation would never receive it.
            ChangeState(CHARACTER_STATE.DEAD);

            dead = true;

            OnCharacterDead();
            UserManager.instance.KillPlayer();
        }
    }

    public void ResetWaveParams()
    {
        // Only wave counters are cleared; totals keep counting across waves.
        waveShots = 0;
        waveBasicArrowsShots = 0;
        waveHits = 0;
        waveBracerUses = 0;
        waveSkullshots = 0;
    }

    public void ActivateParticles()
    {
        bracerParticles.SetActive(true);
    }

    public void DeactivateParticles()
    {
        bracerParticles.SetActive(false);
    }
}
