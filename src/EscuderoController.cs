/*
 * Gives one enemy type its state machine. ChangeState records the previous state, runs the
 * barricade, death and finish actions, and passes each accepted state to the animation controller,
 * ignoring every request once the enemy is dead. ChangeWayPoint acts when the enemy reaches the
 * path's finish waypoint, applying that waypoint's exit state and then picking a new waypoint.
 */
using UnityEngine;

public class EscuderoController : EnemyController
{
    public override void ChangeState(ENEMY_STATE state)
    {

        // Checked before the switch, so the DEAD request itself still reaches the animation
        // controller even though DeactiveEnemy sets dead.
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
                    // A hit while waiting at the barricade cancels the pending attack wait.
                    if(previousState.Equals(ENEMY_STATE.IN_BARRICADE))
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
                    //Start Wait For ATTACK
                    waitForAttackCoroutine = StartCoroutine(WaitForAttackBarricade());
                    break;
                case ENEMY_STATE.EXIT_BARRICADE:
                    hasBarricade = false;
                    // The nested call leaves currentState as MOVING, and the outer call then still
                    // sends EXIT_BARRICADE to the animation controller.
                    ChangeState(ENEMY_STATE.MOVING);
                    break;
                case ENEMY_STATE.ATTACK_BARRICADE:
                    break;
                case ENEMY_STATE.FINISH:
                    FinishEnemy();
                    break;
                case ENEMY_STATE.TUTORIAL_FROZEN:
                    break;
            }

            animationController.ChangeState(state);
        }
    }

    //Cambiar de Way Point
    public override void ChangeWayPoint(WayPointLogic wp)
    {
        //Si llega a sus last WayPoint
        if (!LevelSettings.instance.characterController.IsDead() && wp.transform.Equals(pathEnemyInfo.wpFinish))
        {
            // TUTORIAL_FROZEN stops the enemy only during tutorial steps 4 or 5; otherwise it
            // keeps moving.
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
                else if (wp.exitState.Equals(ENEMY_STATE.TUTORIAL_FROZEN))
                {
                    if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP4) || TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP5))
                    {
                        ChangeState(ENEMY_STATE.STOP);
                    }
                }
            }
            //Cambiar el way point al azar
            selectedPath.GetNewWayPoint(ref pathEnemyInfo);
        }
    }
}
