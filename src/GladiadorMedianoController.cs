/*
 * Drives an enemy that holds an object, switches to THROW at a finish waypoint and later releases
 * a loose copy of the object. Unlike the plain hold-and-release flow, it also records that the
 * throw happened. ChangeState saves the previous state and sets the current one, runs the side
 * effects for the new state, then informs the animation controller. The throw chain is
 * PrepareToThrowAttack, then a random wait, then ThrowAttack, which enters THROWING_ATTACK. A
 * later call to AttackThrow then swaps the copies and resumes MOVING.
 */
using UnityEngine;
using System.Collections;
using System;

public class GladiadorMedianoController : EnemyController
{
    [Header("Throwable Objects")]
    public GameObject staticThrowable;
    public GameObject throwable;

    protected override void Awake()
    {
        base.Awake();
        // The held copy is shown and the throwable copy hidden until AttackThrow. The throwable
        // learns this enemy's type here, before it can ever be used.
        staticThrowable.SetActive(true);
        throwable.SetActive(false);
        throwable.GetComponent<ThrowableObject>().enemyType = this.type;
    } 

    public override void ChangeState(ENEMY_STATE state)
    {
        // Calls are ignored once IsDead() reports true, so death side effects cannot run twice.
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
                    // previousState was just set to the state before HIT. Only a hit taken in
                    // IN_BARRICADE stops the barricade attack coroutine.
                    if (previousState.Equals(ENEMY_STATE.IN_BARRICADE))
                    {
                        Utils.Log("Se Para el ataque");
                        StopCoroutine(waitForAttackCoroutine);
                    }
                    
                    break;
                case ENEMY_STATE.STUN:
                    break;
                case ENEMY_STATE.DEAD:
                    // The handle is null when no barricade attack was started, so it is checked
                    // before stopping.
                    if (waitForAttackCoroutine != null)
                    {
                        StopCoroutine(waitForAttackCoroutine);
                    }
                    DeactiveEnemy();
                    break;
                case ENEMY_STATE.IN_BARRICADE:
                    hasBarricade = true;
                    // The handle is saved so that HIT or DEAD can stop this coroutine later.
                    waitForAttackCoroutine = StartCoroutine(WaitForAttackBarricade());
                    break;
                case ENEMY_STATE.EXIT_BARRICADE:
                    hasBarricade = false;
                    // The nested call forwards MOVING to the animator before this outer call
                    // forwards EXIT_BARRICADE. It leaves previousState as EXIT_BARRICADE and
                    // currentState as MOVING.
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
        // A dead player freezes waypoint handling entirely; no next waypoint is requested either.
        if (!LevelSettings.instance.characterController.IsDead())
        {
            // Only the leg's finish waypoint counts. MOVING or an untested exitState keeps the
            // current state.
            if (wp.transform.Equals(pathEnemyInfo.wpFinish))
            {
                if (!wp.exitState.Equals(ENEMY_STATE.MOVING))
                {
                    if (wp.exitState.Equals(ENEMY_STATE.STOP))
                    {
                        ChangeState(ENEMY_STATE.STOP);
                    }
                    else if (wp.exitState.Equals(ENEMY_STATE.THROW))
                    {
                        ChangeState(ENEMY_STATE.THROW);
                    }
                    else if (wp.exitState.Equals(ENEMY_STATE.FINISH))
                    {
                        ChangeState(ENEMY_STATE.FINISH);
                    }
                }

                // Passed by ref so that the path can overwrite pathEnemyInfo with the next leg.
                selectedPath.GetNewWayPoint(ref pathEnemyInfo);

            }
        }
    }

    //Throw Attack Functions

    public override void PrepareToThrowAttack()
    {
        // A random delay of one to two seconds.
        float delay = UnityEngine.Random.Range(1f, 2f);
        StartCoroutine(WaitToThrowAttack(delay));
    }

    protected override IEnumerator WaitToThrowAttack(float delay)
    {
        // If the GameObject is deactivated during this wait, Unity stops the coroutine and
        // ThrowAttack is never reached.
        yield return new WaitForSeconds(delay);
        //Realizar Ataque

        ThrowAttack();
    }

    protected override void ThrowAttack()
    {
        ChangeState(ENEMY_STATE.THROWING_ATTACK);
    }

    public override void AttackThrow()
    {
        // With the player dead, nothing changes: the object stays held and the state stays
        // THROWING_ATTACK.
        if (!LevelSettings.instance.characterController.IsDead())
        {
            // Detaching from the parent lets the thrown copy move independently of this enemy.
            throwable.transform.parent = null;
            throwable.SetActive(true);
            staticThrowable.SetActive(false);
            // throwableThrowed is set only on an actual release, after the copies are swapped.
            throwableThrowed = true;
            ChangeState(ENEMY_STATE.MOVING);
        }      
    }

}
