/*
 * Drives an enemy that holds an object, switches to THROW at a finish waypoint, and later releases
 * a separate copy of that object into the world. ChangeState saves the previous state and sets the
 * current one. It then runs the side effects for the new state and passes the state to the
 * animation controller. The throw runs in order: PrepareToThrowAttack waits a random delay, then
 * ThrowAttack enters THROWING_ATTACK. AttackThrow, when it is called, swaps the held copy for the
 * loose one and resumes MOVING.
 */
using UnityEngine;
using System.Collections;
using System;

public class GaloController : EnemyController
{
    [Header("Throwable Objects")]
    public GameObject staticThrowable;
    public GameObject throwable;

    protected override void Awake()
    {
        base.Awake();
        // The held copy starts visible and the throwable copy hidden. The throwable is tagged with
        // this enemy's type before any throw can happen.
        staticThrowable.SetActive(true);
        throwable.SetActive(false);
        throwable.GetComponent<ThrowableObject>().enemyType = this.type;
    }

    public override void ChangeState(ENEMY_STATE state)
    {
        // Once currentState is DEAD, every call is ignored, so a dead enemy can neither leave DEAD
        // nor repeat its death side effects.
        if (!currentState.Equals(ENEMY_STATE.DEAD))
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
                    // previousState now holds the state from before HIT. Only a hit taken while in
                    // IN_BARRICADE cancels the pending barricade attack.
                    if (previousState.Equals(ENEMY_STATE.IN_BARRICADE))
                    {
                        Utils.Log("Se Para el ataque");
                        StopCoroutine(waitForAttackCoroutine);
                    }
                    
                    break;
                case ENEMY_STATE.STUN:
                    break;
                case ENEMY_STATE.DEAD:
                    // The handle stays null if no barricade attack was ever started, hence the
                    // check before stopping it.
                    if (waitForAttackCoroutine != null)
                    {
                        StopCoroutine(waitForAttackCoroutine);
                    }
                    DeactiveEnemy();
                    break;
                case ENEMY_STATE.IN_BARRICADE:
                    hasBarricade = true;
                    // The handle is kept so that a later HIT or DEAD can stop this coroutine.
                    waitForAttackCoroutine = StartCoroutine(WaitForAttackBarricade());
                    break;
                case ENEMY_STATE.EXIT_BARRICADE:
                    hasBarricade = false;
                    // The nested call sets previousState to EXIT_BARRICADE and currentState to
                    // MOVING, and forwards MOVING to the animator. The outer call then forwards
                    // EXIT_BARRICADE, so the animator receives MOVING first and EXIT_BARRICADE
                    // last.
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
        // Nothing happens while the player character is dead, not even a request for the next
        // waypoint.
        if (!LevelSettings.instance.characterController.IsDead())
        {
            // Only the finish waypoint of the current leg is handled. An exitState of MOVING, or
            // any value not tested below, leaves the state unchanged.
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

                // pathEnemyInfo is passed by ref so that the path can write the next leg into it.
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
        // The coroutine runs on this MonoBehaviour, so deactivating the GameObject before the
        // delay ends stops it, and the throw never starts.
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
        // If the player is already dead, the object stays held and the state remains
        // THROWING_ATTACK.
        if (!LevelSettings.instance.characterController.IsDead())
        {
            // Clearing the parent detaches the thrown copy so that it no longer follows this
            // enemy's transform.
            throwable.transform.parent = null;
            throwable.SetActive(true);
            staticThrowable.SetActive(false);
            ChangeState(ENEMY_STATE.MOVING);
        }
    }
}
