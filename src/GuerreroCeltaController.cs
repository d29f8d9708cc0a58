/*
 * Drives an enemy with no extra equipment, overriding only the state machine and waypoint
 * handling. ChangeState stores the previous and current state and runs per-state side effects,
 * such as starting or stopping the barricade attack coroutine. It then notifies the animation
 * controller. ChangeWayPoint acts only at the finish waypoint, applying STOP or FINISH before it
 * requests the next waypoint.
 */
using UnityEngine;
using System;

public class GuerreroCeltaController : EnemyController
{
    public override void ChangeState(ENEMY_STATE state)
    {
        // Once IsDead() is true, every call is ignored.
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
                    // previousState is the state before HIT. Only leaving IN_BARRICADE this way
                    // stops the pending attack.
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
                    // The handle is kept so that a hit can stop this coroutine.
                    waitForAttackCoroutine = StartCoroutine(WaitForAttackBarricade());
                    break;
                case ENEMY_STATE.EXIT_BARRICADE:
                    hasBarricade = false;
                    // The nested call reaches the animator first with MOVING, then this call sends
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
        // While the player is dead, nothing happens, including no request for the next waypoint.
        if (!LevelSettings.instance.characterController.IsDead())
        {
            if (wp.transform.Equals(pathEnemyInfo.wpFinish))
            {
                

                // MOVING or any unhandled exitState keeps the current state.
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

                // The path writes the next leg back through the ref parameter.
                selectedPath.GetNewWayPoint(ref pathEnemyInfo);
            }
        }
    }
}
