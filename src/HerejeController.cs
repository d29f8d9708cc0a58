/*
 * Drives an enemy that explodes when it takes FIRE damage, hurting other enemies near it and then
 * dying. Awake builds a physics layer mask from four hit layers. OnEnable prepares a NORMAL damage
 * packet sized by the enemy's level. ApplyDamage triggers ExplodeEnemy, which finds colliders
 * through the mask and damages each distinct EnemyController once. The state machine and waypoint
 * handling follow the shared enemy pattern, with STOP and FINISH as exit states.
 */
using UnityEngine;
using System.Collections.Generic;

public class HerejeController : EnemyController
{
    /// <summary>
    /// Layer indices that are OR-ed into hittableLayersMask, so that OverlapSphere returns only
    /// colliders on these layers.
    /// </summary>
    protected int[] hittableLayers;
    protected int hittableLayersMask;
    protected Collider[] objectsInRange;

    [Header("Hereje Settings")]
    public int[] explosionDamageLevel;

    private Damage explosionDamage;

    /// <summary>
    /// Holds the enemies already damaged by the explosion in progress; it is emptied at the end of
    /// each ExplodeEnemy.
    /// </summary>
    protected List<EnemyController> hittedEnemies = new List<EnemyController>();

    protected override void Awake()
    {
        base.Awake();

        hittedEnemies = new List<EnemyController>();

        hittableLayers = new int[4];

        hittableLayers[0] = LayerMask.NameToLayer("HitNormal");
        hittableLayers[1] = LayerMask.NameToLayer("HitCritical");
        hittableLayers[2] = LayerMask.NameToLayer("HitHalf");
        hittableLayers[3] = LayerMask.NameToLayer("HitShield");

        foreach (int layer in hittableLayers)
        {
            // Each layer sets one bit. For example, if HitNormal were layer 8 and HitCritical
            // layer 9, they would add 256 and 512, giving 768.
            hittableLayersMask |= 1 << layer;
        }  
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // The packet is rebuilt on every enable, so a reused enemy deals the damage for its
        // current level. explosionDamageLevel needs an entry at index (int)level.
        explosionDamage = new Damage();
        explosionDamage.originDamage = Damage.ORIGIN_DAMAGE.OTHER;
        explosionDamage.damageType = Damage.DAMAGE_TYPE.NORMAL;
        explosionDamage.damage = Mathf.RoundToInt(explosionDamageLevel[(int)level]);
    }

    public override void ChangeState(ENEMY_STATE state)
    {
        // Ignored once IsDead() is true.
        if (!IsDead())
        {
            previousState = currentState;
            currentState = state;

            switch (state)
            {
                case ENEMY_STATE.IDDLE:
                    break;
                case ENEMY_STATE.STOP:
                    break;
                case ENEMY_STATE.MOVING:
                    break;
                case ENEMY_STATE.SPECIAL_MOVE:
                    break;
                case ENEMY_STATE.THROW:
                    break;
                case ENEMY_STATE.THROWING_ATTACK:
                    break;
                case ENEMY_STATE.HIT:
                    // Only a hit taken while in IN_BARRICADE stops the barricade attack coroutine.
                    if (previousState.Equals(ENEMY_STATE.IN_BARRICADE))
                    {
                        Utils.Log("Se Para el ataque");
                        StopCoroutine(waitForAttackCoroutine);
                    }
                    break;
                case ENEMY_STATE.STUN:
                    break;
                case ENEMY_STATE.DEAD:
                    DeactiveEnemy();
                    break;
                case ENEMY_STATE.IN_BARRICADE:
                    hasBarricade = true;
                    // The handle is saved so that a hit can stop this coroutine.
                    waitForAttackCoroutine = StartCoroutine(WaitForAttackBarricade());
                    break;
                case ENEMY_STATE.EXIT_BARRICADE:
                    hasBarricade = false;
                    // The animator gets MOVING from the nested call before EXIT_BARRICADE from
                    // this one.
                    ChangeState(ENEMY_STATE.MOVING);
                    break;
                case ENEMY_STATE.ATTACK_BARRICADE:
                    break;
                case ENEMY_STATE.FINISH:
                    FinishEnemy();
                    break;
            }

            animationController.ChangeState(state);
        }
    }

    public override void ChangeWayPoint(WayPointLogic wp)
    {
        // Only the finish waypoint is handled, and only while the player is alive. MOVING or an
        // unhandled exitState keeps the current state, and the next leg is then written into
        // pathEnemyInfo by ref.
        if (!LevelSettings.instance.characterController.IsDead())
        {
            if (wp.transform.Equals(pathEnemyInfo.wpFinish))
            {
                if (!wp.exitState.Equals(ENEMY_STATE.MOVING))
                {
                    if (wp.exitState.Equals(ENEMY_STATE.STOP))
                    {
                        ChangeState(ENEMY_STATE.STOP);
                    }
                    else if (wp.exitState.Equals(ENEMY_STATE.FINISH))
                    {
                        ChangeState(ENEMY_STATE.FINISH);
                    }
                }

                selectedPath.GetNewWayPoint(ref pathEnemyInfo);
            }
        }
    }

    protected override void ApplyDamage(Damage d, ELEMENT_TYPE deadType)
    {
        // The base damage is applied first for every damage type; FIRE adds the explosion on top.
        base.ApplyDamage(d, deadType);

        if (d.damageType.Equals(Damage.DAMAGE_TYPE.FIRE))
        {
            fxManager.PlayOneShot(FX_TYPE.SKULL_EXPLODE_SMALL, transform.position);
            fxManager.PlayDuringTime(FX_TYPE.FIRE_EXPLODE_HEREJE, transform.position, 3.0f);

            // The blast is centred on this enemy's position and fires before KillEnemy is called.
            ExplodeEnemy(2f);
            KillEnemy();
        }
    }

    private void ExplodeEnemy(float radius = 2f)
    {
        Utils.Log("ExplodeHereje");
        objectsInRange = Physics.OverlapSphere(transform.position, radius, hittableLayersMask);

        EnemyController enemyController = null;

        foreach (Collider objectInRange in objectsInRange)
        {
            // The controller is read from the root transform, so colliders on child objects
            // resolve to their enemy.
            enemyController = objectInRange.transform.root.GetComponent<EnemyController>();

            // Colliders without a controller, this enemy's own colliders and enemies already hit
            // are skipped. An enemy with three colliders in range therefore takes the damage once.
            if (enemyController != null && enemyController != this && !hittedEnemies.Contains(enemyController))
            {
                Utils.Log("Enemy Hitted By Hereje");
                hittedEnemies.Add(enemyController);
                enemyController.GetDamageNormal(explosionDamage, ELEMENT_TYPE.NO_ITEM);
            }
        }

        // Clearing the list lets the next explosion hit the same enemies again.
        hittedEnemies.Clear();
    }
}
