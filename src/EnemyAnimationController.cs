using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the enemy's legacy Animation clip for each state and, where a clip ends, makes the call
/// that moves the enemy on: KillEnemy after DEAD, AttackBarricade after each ATTACK_BARRICADE,
/// AttackThrow at the release point of THROWING_ATTACK (THROW itself starts PrepareToThrowAttack),
/// and the return from HIT to the state the hit interrupted. A missing clip lasts clipTime seconds.
/// Each new state cancels the call still pending for the one before.
/// </summary>
public class EnemyAnimationController : MonoBehaviour
{
    [Header("Enemy Animations")]
    public AnimationClip idle;
    public AnimationClip walk;
    public AnimationClip hit;
    public AnimationClip dead;
    public AnimationClip attack;
    public AnimationClip throwAttack;

    public float clipTime = 1f;
    /// <summary>Part of the throw clip played when the throwable leaves the hand.</summary>
    [Range(0, 1)]
    public float throwRelease = 0.5f;

    EnemyController enemy;
    Animation anim;
    ENEMY_STATE stateBeforeHit = ENEMY_STATE.MOVING;

    public void ChangeState(ENEMY_STATE state)
    {
        // FINISH arrives after the enemy has hidden itself, and coroutines need an active object.
        if (state.Equals(ENEMY_STATE.FINISH) || !gameObject.activeInHierarchy)
        {
            return;
        }
        // Found on first use, so the order the enemy's components were added in does not matter.
        if (enemy == null)
        {
            enemy = GetComponent<EnemyController>();
            anim = GetComponentInChildren<Animation>();
        }
        StopAllCoroutines();
        switch (state)
        {
            case ENEMY_STATE.MOVING:
            case ENEMY_STATE.EXIT_BARRICADE:
                Play(walk);
                break;
            case ENEMY_STATE.THROW:
                Play(idle);
                enemy.PrepareToThrowAttack();
                break;
            case ENEMY_STATE.THROWING_ATTACK:
                StartCoroutine(After(Play(throwAttack) * throwRelease, enemy.AttackThrow));
                break;
            case ENEMY_STATE.HIT:
                // A hit during THROW does not go back: the pending throw moves the enemy on.
                StartCoroutine(After(Play(hit), () =>
                {
                    if (!stateBeforeHit.Equals(ENEMY_STATE.THROW))
                    {
                        enemy.ChangeState(stateBeforeHit);
                    }
                }));
                break;
            case ENEMY_STATE.DEAD:
                StartCoroutine(After(Play(dead), enemy.KillEnemy));
                break;
            case ENEMY_STATE.ATTACK_BARRICADE:
                StartCoroutine(After(Play(attack), enemy.AttackBarricade));
                break;
            default:
                Play(idle);
                break;
        }

        // A stun is not gone back to: the enemy ends it itself (EnemyController.GetNormal).
        if (!state.Equals(ENEMY_STATE.HIT) && !state.Equals(ENEMY_STATE.STUN))
        {
            // An interrupted barricade attack starts again from the wait, and a barricade exit
            // has already moved on to walking.
            stateBeforeHit = state.Equals(ENEMY_STATE.ATTACK_BARRICADE) ? ENEMY_STATE.IN_BARRICADE
                : state.Equals(ENEMY_STATE.EXIT_BARRICADE) ? ENEMY_STATE.MOVING : state;
        }
    }

    /// <summary>
    /// Starts the clip and returns how long it lasts, or clipTime when the enemy has no such clip.
    /// </summary>
    float Play(AnimationClip clip)
    {
        if (anim == null || clip == null || anim[clip.name] == null)
        {
            return clipTime;
        }
        anim.CrossFade(clip.name, 0.2f);
        return clip.length / anim[clip.name].speed;
    }

    IEnumerator After(float time, Action action)
    {
        yield return new WaitForSeconds(time);
        action();
    }
}
