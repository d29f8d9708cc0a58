/*
 * Drives an enemy whose only overrides are the state machine and waypoint handling. ChangeState
 * saves the old state, sets the new one and runs its side effects, such as the barricade attack
 * coroutine or deactivation. It then forwards the state to the animation controller. At the finish
 * waypoint, ChangeWayPoint applies STOP or FINISH, then asks the path for the next waypoint.
 */
using UnityEngine;
using System;

public class VikingoGrandeController : EnemyController
{
    public override void ChangeState(ENEMY_STATE state)
    {
        // Calls are ignored once IsDead() reports true.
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
                    // Only a hit received while in IN_BARRICADE stops the barricade attack.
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
                    // The coroutine handle is stored so that HIT can stop it.
                    waitForAttackCoroutine = StartCoroutine(WaitForAttackBarricade());
                    break;
                case ENEMY_STATE.EXIT_BARRICADE:
                    hasBarricade = false;
                    // The animator is told MOVING by the nested call, then EXIT_BARRICADE by this
                    // one.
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
        // Nothing is done while the player is dead, including fetching the next leg.
        if (!LevelSettings.instance.characterController.IsDead())
        {
            if (wp.transform.Equals(pathEnemyInfo.wpFinish))
            {

                // MOVING and any exitState other than STOP or FINISH leave the state unchanged.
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

                // The path stores the next leg in pathEnemyInfo through the ref parameter.
                selectedPath.GetNewWayPoint(ref pathEnemyInfo);
            }
        }
    }
}
