/*
 * Drives an enemy that overrides only its state machine and waypoint handling. ChangeState records
 * the previous and current state and runs side effects for the new state. On IN_BARRICADE it
 * starts the barricade attack, on HIT it stops that attack, and on DEAD or FINISH it deactivates
 * or finishes the enemy. It then passes the state to the animator. ChangeWayPoint reacts only at
 * the finish waypoint, with STOP or FINISH.
 */
using UnityEngine;
using System;

public class VikingoController : EnemyController
{
    public override void ChangeState(ENEMY_STATE state)
    {
        // Once IsDead() is true, calls do nothing.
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
                    // previousState holds the state before HIT; a hit from IN_BARRICADE stops the
                    // pending attack.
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
                    // The handle lets a later HIT stop this coroutine.
                    waitForAttackCoroutine = StartCoroutine(WaitForAttackBarricade());
                    break;
                case ENEMY_STATE.EXIT_BARRICADE:
                    hasBarricade = false;
                    // The nested call sends MOVING to the animator before this call sends
                    // EXIT_BARRICADE.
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
        // While the player is dead, waypoints are ignored and no next leg is fetched.
        if (!LevelSettings.instance.characterController.IsDead())
        {
            // Exit states other than STOP or FINISH, MOVING included, keep the current state.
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

                // The next leg comes back through the ref parameter.
                selectedPath.GetNewWayPoint(ref pathEnemyInfo);
            }
        }
    }
}
