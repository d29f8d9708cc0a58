/*
 * Drives a heavy enemy whose visor can take a critical hit in place of the enemy. ChangeState and
 * ChangeWayPoint follow the shared enemy pattern. At a finish waypoint, STOP and FINISH are the
 * only exit states acted on. GetDamageCritical sends a critical hit either to the visor or to the
 * base handler. HasVisor reports whether visorHealth is still positive.
 */
using UnityEngine;
using System;

public class GladiadorPesadoController : EnemyController
{
    [Header("Visor")]
    public int visorHealth = 0;
    public VisorEject visorScript = null;

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    public override void ChangeState(ENEMY_STATE state)
    {
        // Calls are ignored once IsDead() is true.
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
                    // Only a hit taken from IN_BARRICADE stops the pending barricade attack.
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
                    // The handle is stored so that a HIT from this state can stop the coroutine.
                    waitForAttackCoroutine = StartCoroutine(WaitForAttackBarricade());
                    break;
                case ENEMY_STATE.EXIT_BARRICADE:
                    hasBarricade = false;
                    // The animator receives MOVING from the nested call, then EXIT_BARRICADE from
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
        // While the player is dead, the waypoint is ignored and no next leg is requested.
        if (!LevelSettings.instance.characterController.IsDead())
        {
            if (wp.transform.Equals(pathEnemyInfo.wpFinish))
            {
                

                // MOVING and any exit state other than STOP or FINISH leave the current state as
                // it is.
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

                // By ref, so that the path can store the next leg in pathEnemyInfo.
                selectedPath.GetNewWayPoint(ref pathEnemyInfo);
            }
        }
    }


    public override void GetDamageCritical(Damage d, ELEMENT_TYPE deadType)
    {
        Utils.Log("Get Damage Critical Visor");
        if (!IsDead())
        {
            // The visor takes the hit only while visorScript is set, visorHealth is positive and
            // the damage type differs from sensibleToDamage. Any other case goes to the base
            // handler.
            if (visorScript != null && HasVisor() && !d.damageType.Equals(sensibleToDamage))
            {
                if (HasVisor())
                {
                    // Any absorbed hit ejects the visor and clears visorScript, so the next
                    // critical hit falls through whatever health remains. Example: visorHealth 10
                    // and a hit of 3 leave 7, yet the second hit reaches the base handler.
                    visorHealth -= d.damage;
                    visorScript.Eject();
                    visorScript = null;
                }
            }
            else
            {
                base.GetDamageCritical(d, deadType);
            }
        }
    }

    public override bool HasVisor()
    {
        return visorHealth > 0;
    }
}
