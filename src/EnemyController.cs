/*
 * Drives one enemy along a lane. OnEnable sets health and attack damage from per-level tables and
 * hooks the enemy into the game's update, character-death and steal events. DoUpdate then moves it
 * along pathEnemyInfo's mini path each frame unless it is dead, at a barricade, stopped or hit.
 * Hits arrive through the GetDamage methods, which add bow or bracer bonuses and pass the hit to
 * ApplyDamage, where health drops and either death effects and quest counts fire or poison, ice
 * and stun effects start. Those effects share one ten-second timer that GetNormal resets, and
 * every state change goes through the virtual ChangeState, which the base leaves empty.
 */
using UnityEngine;
using System.Collections;
using System;

public class EnemyController : MonoBehaviour 
{
    public enum ENEMY_LEVEL
    {
        LVL1, LVL2,LVL3, LVL4, LVL5, LVL6, LVL7, LVL8, LVL9, LVL10, LVL11, LVL12, LVL13, LVL14, LVL15, LVL16, LVL17, LVL18, LVL19, LVL20
    }

    public enum COSTUME_TYPE
    {
        CLOTH, METAL
    }

    public ENEMY_LEVEL level;
    public COSTUME_TYPE costume;

    /// <summary>
    /// Multiplier on damage whose type matches sensibleToDamage; for example, 40 damage with the
    /// default 1.5 becomes 60.
    /// </summary>
    [Range(1,4)]
    public float damagePlus = 1.5f;

    [SerializeField]
    public EasingType easingType = EasingType.QUADRATIC;
    public ELEMENT_TYPE type;
    public float attackMultiplier = 1f;
    public float speedMoving = 1f;
    /// <summary>
    /// Scales speedMoving in Move: 1 normally, 0.75 while frozen and 0 while stunned, and GetNormal
    /// sets it back to 1.
    /// </summary>
    private float offsetMovement = 1f;
    public ENEMY_STATE currentState;
    /// <summary>
    /// A subclass ChangeState sets this before each switch, and GetNormal returns to it when a stun
    /// ends.
    /// </summary>
    protected ENEMY_STATE previousState;
    protected ENEMY_STATE previousHitState;
    public Damage.DAMAGE_TYPE sensibleToDamage;

    /// <summary>
    /// Indexed by (int)level in OnEnable, so it needs an entry for each level the enemy is given.
    /// </summary>
    public int[] healthLevel;
    int[] damageLevel;

    /// <summary>
    /// Move recomputes this each frame as speedMoving times offsetMovement.
    /// </summary>
    protected float speed = 1f;

    [HideInInspector]
    public int health, maxHealth;

    [HideInInspector]
    public Damage damage;
    public float timeAttackBarricade = 2f;

    public HealthBar healthBar;
    public GameObject headShot;

    protected bool dead;
    [HideInInspector]
    public bool damagedByTower; //Por si lo mata un Skill Piromante

    // COMPONENTES //
    protected EnemyAnimationController animationController;
    protected Collider enemyCollider;
    protected Collider headCollider;
    public PathLogic selectedPath; //El Path del cual forma parte

    /// <summary>
    /// Holds the current mini path and the step along it; StartPath and GetNewWayPoint fill it by
    /// reference and Move advances the step.
    /// </summary>
    [SerializeField]
    public StageInfo.PathEnemyInfo pathEnemyInfo = new StageInfo.PathEnemyInfo();
    protected BarricadeLogic barricadeLogic;
    /// <summary>
    /// Set while the enemy stands at a barricade; DoUpdate skips Move while it is true.
    /// </summary>
    protected bool hasBarricade;

    protected Transform[] miniPath;

    protected FXManager fxManager;

    protected Coroutine waitForAttackCoroutine;

    [Header("General Sounds")]
    public AudioClip[] deadSounds;

    [HideInInspector]
    public Damage deadDamage;

    /// <summary>
    /// Seconds since the last GetNormal; DoUpdate calls GetNormal again once it reaches
    /// timeTotalEffect.
    /// </summary>
    private float timeEffect;

    //EFFECTS
    private float timeTotalEffect = 10f;
    private bool isStunned;
    private bool isPoisoned;
    [Header("Materials")]
    public Material normalMaterial;
    public Material poisonMaterial;
    public Material iceMaterial;
    public SkinnedMeshRenderer skinnedMeshRenderer;
    public MeshRenderer[] meshRenderers;
    private Coroutine poisonEffectRoutine;

    /// <summary>
    /// Fatality effect started by a fire, electric or ice death; KillEnemy stops it if it is still
    /// playing.
    /// </summary>
    FXSettings fxDeath;

    [HideInInspector]
    public bool throwableThrowed;

    protected virtual void Awake()
    {
        // Attack damage per level, one entry for each of the 20 ENEMY_LEVEL values; OnEnable
        // multiplies the chosen entry by attackMultiplier.
        damageLevel = new int[20] { 16, 20, 27, 35, 46, 59, 77, 100, 130, 169, 220, 286, 372, 484, 629, 818, 1064, 1384, 1799, 2339 };
        animationController = GetComponent<EnemyAnimationController>();
        enemyCollider = GetComponent<Collider>();
        // headShot must be assigned in the inspector and LevelSettings must already exist, since
        // both are dereferenced here.
        headCollider = headShot.GetComponent<Collider>();
        fxManager = LevelSettings.instance.fxManager;

        // Created here because Unity runs Awake before OnEnable, and OnEnable fills this object
        // in.
        damage = new Damage();
    }

    // Use this for initialization
    void Start () 
    {
        // Places the enemy on the path's first start waypoint before StartPath writes the mini
        // path and step into pathEnemyInfo, so Move has a route once the state becomes MOVING.
        transform.position = selectedPath.wayPointsInit[0].position;
        selectedPath.StartPath(ref pathEnemyInfo, selectedPath.wayPointsInit);
        ChangeState(ENEMY_STATE.MOVING);
    }

    protected virtual void OnEnable()
    {
        // Runs on every enable, so health and damage reset each time the object is reactivated.
        // Example: LVL5 with attackMultiplier 1.5 gives 46 * 1.5 = 69 damage.
        health = healthLevel[(int)level];
        maxHealth = health;
        damage.originDamage = Damage.ORIGIN_DAMAGE.OTHER;
        damage.damageType = Damage.DAMAGE_TYPE.NORMAL;
        damage.damage = Mathf.RoundToInt(damageLevel[(int)level] * attackMultiplier);

        // OnDisable removes each of these subscriptions, so an enemy switched off by KillEnemy or
        // FinishEnemy stops updating and stops reacting to events.
        CharacterController.OnCharacterDead += StopEnemy;
        SkillStoleFromEnemy.OnStoleFromEnemy += StoleFromEnemy;
        GameManager.OnUpdate += DoUpdate;
    }

    protected virtual void OnDisable()
    {
        CharacterController.OnCharacterDead -= StopEnemy;
        SkillStoleFromEnemy.OnStoleFromEnemy -= StoleFromEnemy;
        GameManager.OnUpdate -= DoUpdate;
    }

    void DoUpdate()
    {
        // One timer serves all effects: ten seconds after the last GetNormal, whether or not an
        // effect is active, every effect is cleared and the timer restarts.
        timeEffect += Time.deltaTime;
        if (timeEffect >= timeTotalEffect)
        {
            GetNormal();
        }

        // STUN is not a stopped state, so a stunned enemy still calls Move, but an offsetMovement
        // of 0 keeps it in place.
        if (!IsDead() && !hasBarricade && !IsStopped() && !IsHitted())
        {
            Move();
        }
        else if (IsStopped())
        {
            // Stopped states, including the STOP set when the character dies, turn the enemy
            // toward the game camera every frame instead of moving it.
            LookToPlayer();
        }
    }

    public bool HasCloth()
    {
        return costume.Equals(COSTUME_TYPE.CLOTH);
    }

    public bool HasMetal()
    {
        return costume.Equals(COSTUME_TYPE.METAL);
    }

    // Returns if the Enemy has Shield
    public virtual bool HasShield()
    {
        return false;
    }
    // Returns if the Enemy has Visor 
    public virtual bool HasVisor()
    {
        return false;
    }

    //Returns if the enemy currentState is Stopped
    public bool IsStopped()
    {
        // SPECIAL_MOVE, THROW and THROWING_ATTACK count as stopped along with STOP, which halts
        // Move and makes DoUpdate call LookToPlayer.
        return currentState.Equals(ENEMY_STATE.STOP) || currentState.Equals(ENEMY_STATE.SPECIAL_MOVE) || currentState.Equals(ENEMY_STATE.THROW) || currentState.Equals(ENEMY_STATE.THROWING_ATTACK);
    }
    //Returns if the enemy currentState is hitted
    public bool IsHitted()
    {
        return currentState.Equals(ENEMY_STATE.HIT);
    }
    //Returns if the enemy is dead
    public bool IsDead()
    {
        return dead;
    }

    /// <summary>
    /// Empty here; subclasses that need states to change override it, and every state change in
    /// this class goes through it.
    /// </summary>
    public virtual void ChangeState(ENEMY_STATE state)
    {   

    }

    //Move the enemy on path
    void Move()
    {
        // Spline.MoveOnPath advances pathEnemyInfo.step by reference and returns the next position
        // along with an orientation.
        miniPath = pathEnemyInfo.miniPath;

        //Vars for MoveOnPath
        Quaternion orientation_ = transform.localRotation;
        Vector3 currentPos_ = transform.position;
        Vector3 nextPos_ = currentPos_;
        //Avanzar
        speed = speedMoving * offsetMovement;
        nextPos_ = Spline.MoveOnPath(pathEnemyInfo.miniPath, currentPos_, ref pathEnemyInfo.step, ref orientation_, speed, 100f, easingType, true, true);
        //Mover
        orientation_.x = 0;
        orientation_.z = 0;

        // Blends part of the way toward the new heading on each call instead of snapping to it.
        transform.localRotation = Quaternion.Slerp(transform.localRotation, orientation_, (Time.fixedDeltaTime * 10));
        transform.localPosition = nextPos_;
    }

    void LookToPlayer()
    {
        transform.LookAt(LevelSettings.instance.gameCamera.transform.position);
    }

    //Cambiar de Way Point
    public virtual void ChangeWayPoint( WayPointLogic wp)
    {
       
    }

    //Obtiene daño de Towers
    public void GetDamageNormal(Damage d, ELEMENT_TYPE deadType = ELEMENT_TYPE.NO_ITEM)
    {
        Utils.Log("Get Damage Normal Base");
        if (!IsDead())
        {
            // Adds the bracer bonus to a new Damage built from d, so d itself is left as it was.
            Damage newDamage = new Damage(d);

            // Only damage of origin OTHER, which ApplyDamage treats as tower damage, gets the
            // bracer bonus, and only while the bracer's skill is active. Example: 100 damage at 20
            // percent becomes 120.
            if (newDamage.originDamage.Equals(Damage.ORIGIN_DAMAGE.OTHER) && LevelSettings.instance.characterController.HasGoblinBracer()
                && LevelSettings.instance.characterController.bracerScript.skillActived)
            {
                newDamage.damage += Mathf.RoundToInt(newDamage.damage * (LevelSettings.instance.characterController.bracerScript.skillImproveTowerDamage.percentage * 0.01f));
            }

            ApplyDamage(newDamage, deadType);
        }
    }

    /// <summary>
    /// Adds the bow's percentageEffect only when the equipped bow is BOW_BONE_CRUSHER, whatever the
    /// damage origin; otherwise it passes d on unchanged.
    /// </summary>
    public virtual void GetDamageCritical(Damage d, ELEMENT_TYPE deadType)
    {
        Utils.Log("Get Damage Critical Base");
        if (!IsDead())
        {
            if (LevelSettings.instance.characterController.bowScript.type.Equals(ELEMENT_TYPE.BOW_BONE_CRUSHER))
            {
                Damage newDamage = new Damage(d);
                newDamage.damage += Mathf.RoundToInt(newDamage.damage * LevelSettings.instance.characterController.bowScript.percentageEffect * 0.01f);
                ApplyDamage(newDamage, deadType);
            }
            else
            {
                ApplyDamage(d, deadType);
            }
        }
    }

    /// <summary>
    /// Applies shield hits the same way as other damage unless a subclass overrides it.
    /// </summary>
    public virtual void GetDamageShield(Damage d, ELEMENT_TYPE deadType)
    {
        Utils.Log("Get Damage Shield Base");
        if (!IsDead())
        {
            ApplyDamage(d, deadType);
        }
    }

    /// <summary>
    /// Advances the first-time-user flow when an enemy is hit during certain tutorial steps. Steps
    /// 4, 5 and 9 record a step and send an analytics event, and step 7 moves the tutorial on to
    /// step 8.
    /// </summary>
    void CheckDamageTutorial()
    {
        if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP4) || TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP5))
        {
            PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.GolpeaZombie_1);
            AnalyticsManager.instance.FtueStepEvent(true);
        }
        else if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP9))
        {
            PersistentDataObject.instance.SetFtueStep(FTUE_STEP_NAME.GolpeaZombie_2);
            AnalyticsManager.instance.FtueStepEvent(true);
        }

        if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP7))
        {
            TutorialManager.instance.FinishStep();
            TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP8);
        }
    }

    protected virtual void ApplyDamage(Damage d, ELEMENT_TYPE deadType)
    {
        // Runs before the health check, so a killing blow also counts for the tutorial.
        CheckDamageTutorial();

        Utils.Log("ApplyDamage");

        // Subtracts health and shows the damage number; health can drop below zero here and is
        // clamped to zero below.
        ApplyDamageWithPlus(d);

        healthBar.gameObject.SetActive(true);
        healthBar.SetLife((float)health / (float)maxHealth);

        if (health <= 0)
        {
            // deadSounds must hold at least one clip, since Random.Range(0, Length) is used as an
            // index.
            SoundManager.instance.PlayClip(deadSounds[UnityEngine.Random.Range(0, deadSounds.Length)]);

            health = 0;
            deadDamage.originDamage = d.originDamage;

            //analytics
            if (GameManager.instance.tutorialDone && !GameManager.instance.ftueDone && d.originDamage.Equals(Damage.ORIGIN_DAMAGE.ARROW))
            {
                LevelSettings.instance.stageInfo.waveAN.zombiesMatadosConFlecha += 1;
            }

            // Explosive deaths skip the DEAD state and remove the enemy at once through KillEnemy.
            // Fire, electric and ice deaths start a fatality effect, add smoke 1.5 seconds later
            // for fire and electric, and leave removal to the DEAD state.
            if (d.damageType.Equals(Damage.DAMAGE_TYPE.EXPLOSIVE))
            {
                fxManager.PlayOneShot(FX_TYPE.SKULL_EXPLODE_SMALL, transform.position);

                KillEnemy();
            }
            else if (d.damageType.Equals(Damage.DAMAGE_TYPE.FIRE))
            {
                fxDeath = fxManager.Play(FX_TYPE.FATALITY_FIRE, transform.position);
                fxManager.PlayDelayed(FX_TYPE.SMOKE_FIRE, transform.position, 1.5f);
                deadDamage.damageType = Damage.DAMAGE_TYPE.FIRE;
                ChangeState(ENEMY_STATE.DEAD);
            }
            else if (d.damageType.Equals(Damage.DAMAGE_TYPE.ELECTRIC))
            {
                fxDeath = fxManager.Play(FX_TYPE.FATALITY_ELECTRIC, transform.position);
                fxManager.PlayDelayed(FX_TYPE.SMOKE_ELECTRIC, transform.position, 1.5f);
                deadDamage.damageType = Damage.DAMAGE_TYPE.ELECTRIC;
                ChangeState(ENEMY_STATE.DEAD);
            }
            else if (d.damageType.Equals(Damage.DAMAGE_TYPE.ICE))
            {
                fxDeath = fxManager.Play(FX_TYPE.FATALITY_ICE, transform.position);
                deadDamage.damageType = Damage.DAMAGE_TYPE.ICE;
                ChangeState(ENEMY_STATE.DEAD);
            }
            else
            {
                ChangeState(ENEMY_STATE.DEAD);
            }

            // Quest kills are split by origin: arrow kills report the arrow element and the
            // selected bow's type, and OTHER-origin kills report a tower kill with deadType.
            if (deadDamage.originDamage.Equals(Damage.ORIGIN_DAMAGE.ARROW))
            {
                QuestManager.instance.CastDeadArrow(deadType);
                QuestManager.instance.CastDeadBow(UserManager.instance.bows[UserManager.instance.GetSelectedBow()].type);
            }
            else if (deadDamage.originDamage.Equals(Damage.ORIGIN_DAMAGE.OTHER))
            {
                QuestManager.instance.CastDeadTower(deadType);
            }
        }
        else
        {
            // The enemy survived the hit, so record tower damage and then start the matching
            // effect.
            if (d.originDamage.Equals(Damage.ORIGIN_DAMAGE.OTHER))
            {
                damagedByTower = true;
            }

            if (d.damageType.Equals(Damage.DAMAGE_TYPE.POISON))
            {
                GetPoisoned(d, deadType);
                ChangeState(ENEMY_STATE.HIT);
            }
            else if (d.damageType.Equals(Damage.DAMAGE_TYPE.ICE))
            {
                GetFrozen();
                ChangeState(ENEMY_STATE.HIT);
            }
            else if (d.damageType.Equals(Damage.DAMAGE_TYPE.STUN))
            {
                // Stun moves straight to the STUN state through GetStunned rather than to HIT.
                GetStunned();
            }
            else if (!isPoisoned)
            {
                // Plain hits play HIT only when the enemy is not poisoned, so the NORMAL-type
                // poison ticks do not keep triggering hit reactions.
                ChangeState(ENEMY_STATE.HIT);
            }
        }
    }

    /// <summary>
    /// Computes one hit's health loss and on-screen number. Arrow damage whose type matches the
    /// equipped bow's element first gets percentageEffect added, and a type matching
    /// sensibleToDamage is then multiplied by damagePlus. Example: 40 fire arrow damage with a
    /// dragon bow at 25 percent becomes 50, and 75 if fire is the weak type with damagePlus 1.5.
    /// </summary>
    protected void ApplyDamageWithPlus(Damage d)
    {
        int value = 0;

        if (d.originDamage.Equals(Damage.ORIGIN_DAMAGE.ARROW))
        {
            if ((LevelSettings.instance.characterController.HasGoblinBow() && d.damageType.Equals(Damage.DAMAGE_TYPE.EXPLOSIVE))
               || (LevelSettings.instance.characterController.HasDragonBow() && d.damageType.Equals(Damage.DAMAGE_TYPE.FIRE))
               || (LevelSettings.instance.characterController.HasElvenBow() && d.damageType.Equals(Damage.DAMAGE_TYPE.ELECTRIC))
               || (LevelSettings.instance.characterController.HasGuardianBow() && d.damageType.Equals(Damage.DAMAGE_TYPE.ICE))
               || (LevelSettings.instance.characterController.HasDarkElvenBow() && d.damageType.Equals(Damage.DAMAGE_TYPE.POISON))
               || (LevelSettings.instance.characterController.HasMithrilBow() && d.damageType.Equals(Damage.DAMAGE_TYPE.STUN)))
            {
                Damage newDamage = new Damage(d);
                newDamage.damage += Mathf.RoundToInt(newDamage.damage * LevelSettings.instance.characterController.bowScript.percentageEffect * 0.01f);

                if (newDamage.damageType.Equals(sensibleToDamage))
                {
                    value = Mathf.RoundToInt(newDamage.damage * damagePlus);
                    health -= value;
                    LevelSettings.instance.messageManager.ShowMessage(MESSAGE_TYPE.DAMAGE, null, transform.position, value, true);
                }
                else
                {
                    value = newDamage.damage;
                    health -= value;
                    LevelSettings.instance.messageManager.ShowMessage(MESSAGE_TYPE.DAMAGE, null, transform.position, value, false);
                }

                // Returning here stops the general branch below from subtracting the damage a
                // second time.
                return; //para q no siga ejecutando los ifs de abajo
            }
        }

        if (d.damageType.Equals(sensibleToDamage))
        {
            value = Mathf.RoundToInt(d.damage * damagePlus); 
            health -= value;
            // The last argument marks the number as raised by the weakness multiplier.
            LevelSettings.instance.messageManager.ShowMessage(MESSAGE_TYPE.DAMAGE, null, transform.position, value, true);
        }
        else
        {
            value = d.damage;
            health -= value;
            LevelSettings.instance.messageManager.ShowMessage(MESSAGE_TYPE.DAMAGE, null, transform.position, value, false);
        }
    }

    //Desactiva al enemigo cuando muere
    protected virtual void DeactiveEnemy()
    {
        // Setting dead makes IsDead true, so later damage calls and subclass ChangeState calls are
        // ignored; turning off the colliders stops further hits on the body or head.
        dead = true;
        enemyCollider.enabled = false;
        headCollider.enabled = false;
        healthBar.gameObject.SetActive(false);
        Utils.Log("EnemyToDummy");
    }

    /// <summary>
    /// Removes a dead enemy: lowers the stage's enemy count and checks how many remain, stops any
    /// lingering fatality effect, plays the final effect, shows gold, then disables the object,
    /// which runs OnDisable and drops its subscriptions.
    /// </summary>
    public void KillEnemy()
    {
        Utils.Log("KillEnemy");
        LevelSettings.instance.stageInfo.DecreaseEnemyCounter();
        LevelSettings.instance.stageInfo.CheckEnemiesLeft();
        if (fxDeath != null)
        {
            fxManager.Stop(fxDeath);
            fxDeath = null;
        }
        LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.FATALITY_DEAD, transform.position + Vector3.up);
        LevelSettings.instance.goldChest.ShowGold(transform.position);

        DeactiveEnemy();

        gameObject.SetActive(false);
    }

    /// <summary>
    /// While the character is alive, reports to the character with zero damage and this element
    /// type, stops the enemy's coroutines and lowers the enemy count. The object is disabled either
    /// way.
    /// </summary>
    protected void FinishEnemy()
    {
        if (!LevelSettings.instance.characterController.IsDead())
        {
            LevelSettings.instance.characterController.GetDamage(0, type.ToString());

            StopAllCoroutines();
            LevelSettings.instance.stageInfo.DecreaseEnemyCounter();
        }

        gameObject.SetActive(false);
    }

    //Attack Barricade
    public void AttackBarricade()
    {
        Utils.Log("Attack Barricade");
        if (barricadeLogic != null)
        {
            // Uses the damage value OnEnable set from damageLevel.
            barricadeLogic.GetDamage(damage.damage);
        }
        // Going back into IN_BARRICADE lets a subclass restart the wait, so attacks repeat every
        // timeAttackBarricade seconds while the barricade reference is held.
        if(barricadeLogic)
            ChangeState(ENEMY_STATE.IN_BARRICADE);
    }
	//Exit from Barricade
	public void ExitFromBarricade(BarricadeLogic barricade)
    {
        Utils.Log("Exit Barricade");
        // Clearing the reference makes any pending WaitForAttackBarricade finish without
        // attacking.
        barricadeLogic = null;
        ChangeState(ENEMY_STATE.EXIT_BARRICADE);
    }
    //Enter in Barricade
    public void EnterInBarricade(BarricadeLogic barricade)
    {
        Utils.Log("Enter Barricade");
        // Ignores a second entry into the same barricade so the attack wait does not start twice.
        if(barricadeLogic != barricade)
        {
            barricadeLogic = barricade;
            ChangeState(ENEMY_STATE.IN_BARRICADE);
        }
    }

    //Wait Attack
    public IEnumerator WaitForAttackBarricade()
    {
        Utils.Log("WaitForAttackBarricade");
        yield return new WaitForSeconds(timeAttackBarricade);

        // Checked again after the wait because the enemy may have died or left the barricade in
        // the meantime.
        if (barricadeLogic && !dead)
        {
            Utils.Log("Cambiando a Ataque Barricada");
            ChangeState(ENEMY_STATE.ATTACK_BARRICADE);
        }
    }

    //Use throwable power
    public virtual void PrepareToThrowAttack()
    {
    }

    /// <summary>
    /// The base version yields once and ends.
    /// </summary>
    protected virtual IEnumerator WaitToThrowAttack(float delay)
    {
        yield return null;
    }

    protected virtual void ThrowAttack()
    {
    }

    public virtual void AttackThrow()
    {
    }

    //Get Effects
    public void GetPoisoned(Damage d, ELEMENT_TYPE deadType)
    {
        // GetNormal first clears any earlier effect, including a running poison routine, and
        // restarts the ten-second timer.
        GetNormal();
        skinnedMeshRenderer.material = poisonMaterial;
        for (int m = 0; m < meshRenderers.Length; m++)
        {
            if (meshRenderers[m] != null)
            {
                meshRenderers[m].material = poisonMaterial;
            }
        }
        isPoisoned = true;
        Damage poisonDamage = new Damage();
        poisonDamage.originDamage = d.originDamage;
        poisonDamage.damageType = Damage.DAMAGE_TYPE.NORMAL;
        // Each tick deals 10 percent of the hit as NORMAL damage with the same origin; for
        // example, a 50-point poison hit ticks for 5.
        poisonDamage.damage = Mathf.RoundToInt(d.damage * 0.1f);
        poisonEffectRoutine = StartCoroutine(PoisonEffect(poisonDamage, deadType));
    }

    public void GetFrozen()
    {
        GetNormal();
        skinnedMeshRenderer.material = iceMaterial;
        for (int m = 0; m < meshRenderers.Length; m++)
        {
            if (meshRenderers[m] != null)
            {
                meshRenderers[m].material = iceMaterial;
            }
        }
        // Slows movement to three quarters until GetNormal restores it to 1.
        offsetMovement = 0.75f;
    }

    public void GetStunned()
    {
        GetNormal();
        offsetMovement = 0f;
        isStunned = true;
        // previousState ends up holding the state from before the stun, which GetNormal returns
        // to.
        ChangeState(ENEMY_STATE.STUN);
    }

    public void GetNormal()
    {
        timeEffect = 0f;
        // Only a stun has a state to undo; poison and ice need only their materials and speed
        // reset.
        if (isStunned)
        {
            ChangeState(previousState);
        }
        
        isStunned = false;
        isPoisoned = false;
        if (poisonEffectRoutine != null)
        {
            // Stopping the routine here ends the poison ticks at once instead of after the next
            // one-second wait.
            StopCoroutine(poisonEffectRoutine);
            poisonEffectRoutine = null;
        }
        skinnedMeshRenderer.material = normalMaterial;
        for (int m = 0; m < meshRenderers.Length; m++)
        {
            if (meshRenderers[m] != null)
            {
                meshRenderers[m].material = normalMaterial;
            }
        }

        offsetMovement = 1f;
    }

    /// <summary>
    /// Ticks once a second through GetDamageNormal, so OTHER-origin ticks also get the bracer
    /// bonus, and stops once isPoisoned is cleared.
    /// </summary>
    IEnumerator PoisonEffect(Damage d, ELEMENT_TYPE deadType)
    {
        while (isPoisoned)
        {
            yield return new WaitForSeconds(1f);
            GetDamageNormal(d, deadType);
        }
    }

    /// <summary>
    /// Handles the character-death event: every enabled enemy switches to STOP and then faces the
    /// camera.
    /// </summary>
    void StopEnemy()
    {
        ChangeState(ENEMY_STATE.STOP);
    }
    /// <summary>
    /// Subscribed to the steal event, but does nothing in this class.
    /// </summary>
    void StoleFromEnemy()
    {
    }
}
