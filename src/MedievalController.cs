/*
 * Drives an armoured enemy whose shield and visor can each take a hit before being ejected, and
 * which moves a tutorial forward. GetDamageShield and GetDamageCritical send a hit to the armour
 * piece while its eject script is set. They then clear that script so later hits reach the base
 * handlers. At a finish waypoint, ChangeWayPoint applies STOP or FINISH, and TUTORIAL_FROZEN stops
 * the enemy only during tutorial steps 6 and 7. Either damage handler moves the tutorial from step
 * 7 to step 8, and DeactiveEnemy also disables the shield collider.
 */
using UnityEngine;
using System;

public class MedievalController : EnemyController
{
    [Header("Enemy Sounds")]
    public AudioClip damageShieldSound;
    public AudioClip brokenShieldSound;

    [Header("Shield")]
    public int shieldHealth = 0;
    public EjectParts shieldEjectScript = null;
    public Collider shieldCollider = null;

    [Header("Visor")]
    public int visorHealth = 0;
    public VisorEject visorScript = null;

    protected override void OnEnable()
    {
        base.OnEnable();

    }

    public override void ChangeState(ENEMY_STATE state)
    {
        // Every call is ignored once IsDead() is true.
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
                    // Only a hit taken from IN_BARRICADE stops the barricade attack.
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
                    // The handle is kept so that HIT can stop this coroutine.
                    waitForAttackCoroutine = StartCoroutine(WaitForAttackBarricade());
                    break;
                case ENEMY_STATE.EXIT_BARRICADE:
                    hasBarricade = false;
                    // The animator receives MOVING first, from the nested call, and EXIT_BARRICADE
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
        // A dead player suspends waypoint handling, and no next leg is requested.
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
                    else if (wp.exitState.Equals(ENEMY_STATE.TUTORIAL_FROZEN))
                    {
                        // TUTORIAL_FROZEN stops the enemy only during STEP6 or STEP7; at any other
                        // step the state is left unchanged.
                        if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP6) ||
                            TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP7))
                        {
                            ChangeState(ENEMY_STATE.STOP);
                        }
                    }
                }

                // The path writes the next leg back into pathEnemyInfo through the ref parameter.
                selectedPath.GetNewWayPoint(ref pathEnemyInfo);
            }
        }
    }


    public override void GetDamageCritical(Damage d, ELEMENT_TYPE deadType)
    {
        Utils.Log("Get Damage Critical Visor");
        if (!IsDead())
        {
            // The visor takes the hit only when visorScript is set, visorHealth is positive and
            // the damage type differs from sensibleToDamage.
            if (visorScript != null && HasVisor() && !d.damageType.Equals(sensibleToDamage))
            {
                if (HasVisor())
                {
                    // One absorbed hit ejects the visor and clears visorScript, so later critical
                    // hits go to the base whatever health remains. Example: 10 minus a hit of 3
                    // leaves 7, but the visor is already gone.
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

        // This check sits outside the IsDead guard. It runs even for a dead enemy, whichever
        // branch took the hit.
        if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP7))
        {
            TutorialManager.instance.FinishStep();
            TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP8);
        }
    }

    public override void GetDamageShield(Damage d, ELEMENT_TYPE deadType)
    {
        Utils.Log("Get Damage Shield");
        if (!IsDead())
        {
            if (shieldEjectScript != null)
            {
                // With the script set but shieldHealth at 0 or below, the hit changes nothing.
                if (HasShield())
                {
                    // The first shield hit ejects the shield as broken and clears
                    // shieldEjectScript, so later hits go to the base handler. Example:
                    // shieldHealth 20 and a hit of 5 leave 15, yet the shield is gone.
                    shieldHealth -= d.damage;
                    shieldEjectScript.EjectBroken(false);
                    SoundManager.instance.PlayClip(brokenShieldSound, false);
                    shieldEjectScript = null;
                }
            }
            else
            {
                base.GetDamageShield(d, deadType);
            }
        }

        // As in GetDamageCritical, this runs outside the IsDead guard and whichever branch handled
        // the hit.
        if (TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP7))
        {
            TutorialManager.instance.FinishStep();
            TutorialManager.instance.StartStep(TutorialManager.TUTORIAL_STEPS.STEP8);
        }
    }

    public override bool HasShield()
    {
        return shieldHealth > 0;
    }

    public override bool HasVisor()
    {
        return visorHealth > 0;
    }

    protected override void DeactiveEnemy()
    {
        base.DeactiveEnemy();
        // This runs after the base deactivation. A disabled collider joins no physics contacts or
        // queries, so the shield stops catching hits.
        shieldCollider.enabled = false;
    }
}
