/*
 * A pooled projectile. Generate makes a disabled copy for the pool, and ThrowAction launches it
 * with an impulse toward the character controller's aim point. While it flies, ArrowUpdate turns
 * it to face its motion and pushes its velocity down each frame. On a trigger contact, the
 * collider's tag and layer decide whether to count a hit, which damage to pass to the enemy on the
 * collider's root, which effects to play, and whether to return the arrow to its pool; explosive
 * types then also hurt nearby enemies. An arrow that hits nothing is returned after 2.5 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FenvotiaPool;

public class Arrow : MonoBehaviour, IPooleableObject
{
    public Rigidbody body;
    /// <summary>
    /// Per-frame drop at 60 fps, loaded from the bow in ThrowAction and zeroed by ResetArrow.
    /// </summary>
    protected float offsetY_general;
    /// <summary>
    /// Shot-specific drop, reduced in ThrowAction by the controller's throw offset.
    /// </summary>
    protected float offsetY_shot;

    WaitForEndOfFrame waitForEndOfFrame;
    /// <summary>
    /// True from ThrowAction until ResetArrow. It gates ArrowUpdate's steering and the explosion
    /// check at the end of OnTriggerEnter.
    /// </summary>
    protected bool flying = false;

    [SerializeField]
    public Damage damage;

    /// <summary>
    /// Enemy found on the root of the last collider struck, cleared at each trigger. ExplodeArrow
    /// skips it so the direct target is not damaged a second time by the blast.
    /// </summary>
    protected EnemyController enemyHit;
    private Transform parentHit;
    private Vector3 vectorHit;

    protected Transform impactPos;

    protected TrailRenderer trailRenderer;

    public enum ARROW_TYPES { ELEMENTAL, RADIUS, MULTIPLE };
    public ARROW_TYPES arrowType;

    public ELEMENT_TYPE type = ELEMENT_TYPE.ARROW_DEFAULT;

    // The quiver slot whose pool handed this arrow out; set by CharacterController.CreateArrow.
    [HideInInspector]
    public int poolIndex;

    #region Sounds
    [Header("Sounds")]
    public AudioClip clothImpactSound;
    public AudioClip metalImpactSound;
    public AudioClip criticImpactSound;
    public AudioClip[] throwSounds;
    protected SoundManager soundManager;
    #endregion

    protected Coroutine arrowUpdateCoroutine;
    protected Coroutine deactiveArrowCoroutine;

    /// <summary>
    /// Enemies already damaged by the current explosion. An enemy with several colliders in range
    /// is therefore damaged once.
    /// </summary>
    protected List<EnemyController> hittedEnemies = new List<EnemyController>();

    protected int[] hittableLayers;
    /// <summary>
    /// Bitmask built in Start from hittableLayers and used by ExplodeArrow's sphere query.
    /// </summary>
    protected int hittableLayersMask;

    protected Collider[] objectsInRange;

    public IPooleableObject Generate()
    {
        // The copy is created at a far-off point under the controller's arrow parent and disabled
        // at once. The pool receives its Arrow component, not the GameObject.
        var arrowObj = Instantiate<GameObject>(gameObject, new Vector3(999999,999999,999999), Quaternion.identity, LevelSettings.instance.characterController.arrowParent);
        arrowObj.SetActive(false);
        return arrowObj.GetComponent<Arrow>();
    }

    public void DestroyObject()
    {
        Destroy(gameObject);
    }

    protected virtual void Awake()
    {
        soundManager = SoundManager.instance;
        // Needs children named "TrailRenderer" and "ImpactPos". If either is missing, Find returns
        // null and the following access fails.
        trailRenderer = transform.Find("TrailRenderer").GetComponent<TrailRenderer>();
        impactPos = transform.Find("ImpactPos");
        waitForEndOfFrame = new WaitForEndOfFrame();
    }

    protected virtual void Start()
    {
        trailRenderer.enabled = false;
        // Start runs once in an object's life, on its first enable, so this list and the mask
        // persist across reuse from the pool.
        hittedEnemies = new List<EnemyController>();
        hittableLayers = new int[] { 
            LayerMask.NameToLayer("PotionTerrain"), 
            LayerMask.NameToLayer("HitNormal"), 
            LayerMask.NameToLayer("HitCritical"), 
            LayerMask.NameToLayer("HitHalf"), 
            LayerMask.NameToLayer("HitShield"), 
            LayerMask.NameToLayer("CollisionDetector"),
            LayerMask.NameToLayer("Default")
        };

        // Sets one bit per layer index; for example, layers 8 and 9 give 256 | 512 = 768.
        foreach (var layer in hittableLayers)
        {
            hittableLayersMask |= 1 << layer;
        }
        
    }

    /// <summary>
    /// Each of these element checks is true for the base element and for its MULTIPLE and RADIOUS
    /// variants.
    /// </summary>
    public bool IsPoison
    {
        get
        {
            return type == ELEMENT_TYPE.ARROW_POISON || type == ELEMENT_TYPE.ARROW_POISON_MULTIPLE || type == ELEMENT_TYPE.ARROW_POISON_RADIOUS;
        }
    }

    public bool IsIce
    {
        get
        {
            return type == ELEMENT_TYPE.ARROW_ICE || type == ELEMENT_TYPE.ARROW_ICE_MULTIPLE || type == ELEMENT_TYPE.ARROW_ICE_RADIOUS;
        }
    }

    public bool IsStun
    {
        get
        {
            return type == ELEMENT_TYPE.ARROW_STUN || type == ELEMENT_TYPE.ARROW_STUN_MULTIPLE || type == ELEMENT_TYPE.ARROW_STUN_RADIOUS;
        }
    }

    #region Update

    /// <summary>
    /// Loops until DeactiveArrow stops it, stepping once per rendered frame. Rotation is applied
    /// before the downward push, so the arrow faces the velocity from the last physics step.
    /// </summary>
    protected IEnumerator ArrowUpdate()
    {
        while (true)
        {
            if (flying)
            {
                UpdateRotation();
                UpdateDirection();
            }

            yield return waitForEndOfFrame;
        }

    }

    private void UpdateDirection()
    {
        if (body != null)
        {
            // VelocityChange ignores mass. The offsets are the drop of one frame at the game's 60 fps,
            // scaled to this frame's length: with general 0.1 and shot 0.05, vertical velocity drops
            // by 0.15 each 60th of a second at any frame rate.
            body.AddForce(new Vector3(0, -offsetY_general - offsetY_shot, 0) * (Time.deltaTime * 60f), ForceMode.VelocityChange);
        }
    }

    private void UpdateRotation()
    {
        if (body != null)
        {
            transform.LookAt(transform.position + body.velocity);
        }
    }

    public void setOffsetY(float general, float shot)
    {
        offsetY_general = general;
        offsetY_shot = shot;
    }
    
    #endregion

    /// <summary>
    /// Order matters here. Detaching from the parent keeps the flight from following the bow. The
    /// body is made non-kinematic before AddForce, because forces are ignored on kinematic bodies.
    /// </summary>
    public virtual void ThrowAction()
    {
        Utils.Log("Objetivo: " + LevelSettings.instance.characterController.GetPositionArrow());
        Utils.Log("OffsetThrowArrow: " + LevelSettings.instance.characterController.GetOffsetThrowArrow());
        transform.parent = null;
        setOffsetY(LevelSettings.instance.characterController.bowScript.offsetY_general, LevelSettings.instance.characterController.bowScript.offsetY_shot);
        body.isKinematic = false;
        trailRenderer.enabled = true;

        var targetPos = LevelSettings.instance.characterController.GetPositionArrow();
        var dir = (targetPos - transform.position).normalized;
        
        // An Impulse force, so the speed gained is the force divided by the body's mass.
        body.AddForce(dir * LevelSettings.instance.characterController.GetForceThrowArrow(), ForceMode.Impulse);

        // Only the shot part shrinks: with shot 0.05 and a throw offset of 0.4, it becomes 0.03,
        // while the general part stays as loaded.
        offsetY_shot *= (1 - LevelSettings.instance.characterController.GetOffsetThrowArrow());

        flying = true;

        // throwSounds must not be empty, since Random.Range(0, 0) returns 0 and indexing an empty
        // array throws.
        soundManager.PlayClip(throwSounds[Random.Range(0, throwSounds.Length)]);

        // Coroutines cannot start on an inactive object. An inactive arrow still gets the impulse,
        // but no steering and no timeout.
        if(gameObject.activeSelf)
        {
            arrowUpdateCoroutine = StartCoroutine(ArrowUpdate());
            // Timeout that returns the arrow if no trigger stops it first.
            deactiveArrowCoroutine = StartCoroutine(DeactiveArrowDelayed(2.5f));
        }   
    }

    public bool IsFlying()
    {
        return flying;
    }

    /// <summary>
    /// Puts the arrow back in its resting state for the next throw. Setting flying to false is also
    /// what allows the explosive check in OnTriggerEnter to run.
    /// </summary>
    protected void ResetArrow()
    {
        body.isKinematic = true;
        trailRenderer.enabled = false;
        offsetY_general = 0;
        offsetY_shot = 0;
        flying = false;
    }

    protected IEnumerator DeactiveArrowDelayed(float time)
    {
        yield return new WaitForSeconds(time);
        DeactiveArrow();
    }

    /// <summary>
    /// Stops the steering and the timeout, resets the arrow, releases it to its pool, and then
    /// parks it disabled under the arrow parent.
    /// </summary>
    protected virtual void DeactiveArrow()
    {
        StopCoroutine(arrowUpdateCoroutine);
        StopCoroutine(deactiveArrowCoroutine);

        ResetArrow();
        // It goes back to the pool it was taken from, even if another slot is selected now.
        LevelSettings.instance.characterController.arrowPools[poolIndex].Release(this);
        gameObject.transform.parent = LevelSettings.instance.characterController.arrowParent;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// RADIOUS types play an EXPLODE effect, and the others play an IMPACT effect at impactPos. Any
    /// element not listed here plays nothing.
    /// </summary>
    private void PlayImpact()
    {
        switch (type)
        {
            case ELEMENT_TYPE.ARROW_DEFAULT:
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.NORMAL_IMPACT, impactPos.position);
                break;
            case ELEMENT_TYPE.ARROW_FIRE:
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.FIRE_IMPACT, impactPos.position);
                break;
            case ELEMENT_TYPE.ARROW_FIRE_RADIOUS:
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.FIRE_EXPLODE, impactPos.position);
                break;
            case ELEMENT_TYPE.ARROW_FIRE_MULTIPLE:
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.FIRE_IMPACT, impactPos.position);
                break;
            case ELEMENT_TYPE.ARROW_ELECTRIC:
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.ELECTRIC_IMPACT, impactPos.position);
                break;
            case ELEMENT_TYPE.ARROW_ELECTRIC_RADIOUS:
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.ELECTRIC_EXPLODE, impactPos.position);
                break; 
            case ELEMENT_TYPE.ARROW_ELECTRIC_MULTIPLE:
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.ELECTRIC_IMPACT, impactPos.position);
                break;
            case ELEMENT_TYPE.ARROW_ICE:
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.ICE_IMPACT, impactPos.position);
                break;
            case ELEMENT_TYPE.ARROW_ICE_RADIOUS:
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.ICE_EXPLODE, impactPos.position);
                break;
            case ELEMENT_TYPE.ARROW_ICE_MULTIPLE:
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.ICE_IMPACT, impactPos.position);
                break;
            case ELEMENT_TYPE.ARROW_STUN:
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.STUN_IMPACT, impactPos.position);
                break;
            case ELEMENT_TYPE.ARROW_STUN_RADIOUS:
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.STUN_EXPLODE, impactPos.position);
                break;
            case ELEMENT_TYPE.ARROW_STUN_MULTIPLE:
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.STUN_IMPACT, impactPos.position);
                break;
            case ELEMENT_TYPE.ARROW_POISON:
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.POISON_IMPACT, impactPos.position);
                break;
            case ELEMENT_TYPE.ARROW_POISON_RADIOUS:
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.POISON_EXPLODE, impactPos.position);
                break;
            case ELEMENT_TYPE.ARROW_POISON_MULTIPLE:
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.POISON_IMPACT, impactPos.position);
                break;
            case ELEMENT_TYPE.ARROW_EXPLOSIVE:
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.EXPLOSIVE_IMPACT, impactPos.position);
                break;
            case ELEMENT_TYPE.ARROW_EXPLOSIVE_RADIOUS:
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.EXPLOSIVE_EXPLODE, impactPos.position);
                break;
            case ELEMENT_TYPE.ARROW_EXPLOSIVE_MULTIPLE:
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.EXPLOSIVE_IMPACT, impactPos.position);
                break;
        }
    }

    /// <summary>
    /// Damage is worked out before the collider is inspected. The bow bonus is a percentage of base
    /// damage, and the bracer bonus is a percentage of the boosted value, so the two compound.
    /// Example: base 20 with a bow improve of 10 gives 22; a 25% bracer skill adds RoundToInt(5.5)
    /// = 6, giving 28; a critical then gives RoundToInt(42) = 42.
    /// </summary>
    protected virtual void OnTriggerEnter(Collider other)
    {
        Utils.Log("He Chocado con: " + other.name);

        // The bonuses are added to a new Damage built from the arrow's own, and the bow bonus is
        // read from the unmodified damage field.
        Damage hitDamage = new Damage(this.damage);
        hitDamage.damage += Mathf.RoundToInt(damage.damage * (LevelSettings.instance.characterController.bowScript.damageImprove * 0.01f));
        
        if(LevelSettings.instance.characterController.HasElvenBracer() && LevelSettings.instance.characterController.bracerScript.skillActived)
        {
            hitDamage.damage += Mathf.RoundToInt(hitDamage.damage * (LevelSettings.instance.characterController.bracerScript.skillImproveArrowDamage.percentage * 0.01f));
        }

        // Cleared so that an enemy from an earlier contact is not spared by this contact's
        // explosion.
        enemyHit = null;

        // Cover is checked before the hit layers and Untagged last. A collider that matches none
        // of these leaves the arrow flying, and does not explode it.
        if(other.CompareTag("Cover"))
        {
            PlayImpact();
            DeactiveArrow();
        }
        else if(other.gameObject.layer.Equals(LayerMask.NameToLayer("HitShield")))
        {
            // The counters are incremented first, so the stored value is the new total.
            PersistentDataObject.instance.SetInt(INT_PARAMS.HITS, ++LevelSettings.instance.characterController.hits);
            PersistentDataObject.instance.SetInt(INT_PARAMS.WAVE_HITS, ++LevelSettings.instance.characterController.waveHits);

            PlayImpact();
            // The enemy is looked up on the collider's root object. If none is found, the effect
            // still plays and the arrow is still returned.
            enemyHit = other.transform.root.GetComponent<EnemyController>();
            if (enemyHit != null)
            {
                Utils.ShakeCamera(0.5f, 100, 90, 0.1f);
                enemyHit.GetDamageShield(hitDamage, type);
            }
            DeactiveArrow();
        }
        else if (other.gameObject.layer.Equals(LayerMask.NameToLayer("HitCritical")))
        {
            PersistentDataObject.instance.SetInt(INT_PARAMS.SKULLSHOTS, ++LevelSettings.instance.characterController.skullshots);
            PersistentDataObject.instance.SetInt(INT_PARAMS.WAVE_SKULLSHOTS, ++LevelSettings.instance.characterController.waveSkullshots);

            PlayImpact();

            Damage criticalDamage = new Damage(hitDamage);
            // Critical hits deal 1.5 times the boosted damage, rounded to the nearest integer.
            criticalDamage.damage = Mathf.RoundToInt(criticalDamage.damage * 1.5f);

            enemyHit = other.transform.root.GetComponent<EnemyController>();
            if (enemyHit != null) 
            {
                enemyHit.GetDamageCritical(criticalDamage, type);
                LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.SKULLSHOT, transform.position);
                LevelSettings.instance.messageManager.ShowMessage(MESSAGE_TYPE.SKULLSHOT, null, transform.position + Vector3.up * 1.75f);
                Utils.ShakeCamera(1, 150, 90, 0.25f);
                // Explosive damage skips the critical sound.
                if (!criticalDamage.damageType.Equals(Damage.DAMAGE_TYPE.EXPLOSIVE)) soundManager.PlayClip(criticImpactSound);
            }
            DeactiveArrow();
        }
        else if (other.gameObject.layer.Equals(LayerMask.NameToLayer("HitNormal")))
        {
            PersistentDataObject.instance.SetInt(INT_PARAMS.HITS, ++LevelSettings.instance.characterController.hits);
            PersistentDataObject.instance.SetInt(INT_PARAMS.WAVE_HITS, ++LevelSettings.instance.characterController.waveHits);
            
            PlayImpact();

            enemyHit = other.transform.root.GetComponent<EnemyController>();
            if (enemyHit != null)
            {
                // Explosive damage skips the cloth and metal hit sounds; otherwise the cloth sound
                // plays if the enemy has cloth, and the metal sound plays if not.
                if (!hitDamage.damageType.Equals(Damage.DAMAGE_TYPE.EXPLOSIVE))
                {
                    if (enemyHit.HasCloth()) soundManager.PlayClip(clothImpactSound);
                    else soundManager.PlayClip(metalImpactSound);
                }
                Utils.ShakeCamera(0.5f, 100, 90, 0.1f);
                enemyHit.GetDamageNormal(hitDamage, type);
            }
            DeactiveArrow();
        }
        else if (other.CompareTag("Untagged"))
        {
            // Counts missed arrows only when the tutorial is done and the FTUE flag is not yet
            // set.
            if(GameManager.instance.tutorialDone && !GameManager.instance.ftueDone) LevelSettings.instance.stageInfo.waveAN.flechasFallidas += 1;
            PlayImpact();
            DeactiveArrow();
        }

        // Runs after a branch that stopped the arrow, not when it flies on. The arrow is not moved
        // by DeactiveArrow, so the blast is centred where it hit.
        if(!flying && (type.Equals(ELEMENT_TYPE.ARROW_EXPLOSIVE) || type.Equals(ELEMENT_TYPE.ARROW_EXPLOSIVE_MULTIPLE)))
        {
            // Every branch that stopped the arrow also released it, so this blast runs after the
            // arrow is back in its pool.
            ExplodeArrow(2f);
        }
    }

    /// <summary>
    /// The blast uses the arrow's base damage, without the bow or bracer bonuses, and only on
    /// enemies other than enemyHit.
    /// </summary>
    protected virtual void ExplodeArrow(float radius = 2f)
    {
        Utils.Log("ExplodeArrow");

        // Only colliders on the hittable layers are returned. An enemy is found from each
        // collider's root, as in OnTriggerEnter.
        objectsInRange = Physics.OverlapSphere(transform.position, radius, hittableLayersMask);
        soundManager.PlayClip(metalImpactSound);

        EnemyController enemyInRange = null;

        foreach (var colliderInRange in objectsInRange)
        {
            enemyInRange = colliderInRange.transform.root.GetComponent<EnemyController>();

            if(enemyInRange != null && enemyInRange != enemyHit && !hittedEnemies.Contains(enemyInRange))
            {
                Utils.Log("Enemy Hitted By Arrow Radius");
                hittedEnemies.Add(enemyInRange);
                enemyInRange.GetDamageNormal(damage, type);
            }
        }

        // Cleared so that the next explosion of this pooled arrow starts empty.
        hittedEnemies.Clear();
    }
}
