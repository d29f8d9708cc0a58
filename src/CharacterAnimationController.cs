/*
 * Drives a character's legacy Animation component and an optional bow Animation from a state
 * machine. ChangeState records the state and crossfades a character clip together with the bow
 * clip named on CharacterController.bowScript. Timed states start coroutines that wait until an
 * animation stops and then pass the next state to CharacterController, giving the chains TENSE to
 * IDLE_TENSE and SHOT to PUT_DOWN_ARROW to IDLE_TENSE.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterAnimationController : MonoBehaviour {

    CharacterController characterController;

    Animation characterAnim;

    [HideInInspector]
    public Animation bowAnim;

    [Header("Character Animations")]
    public AnimationClip showBow;
    /// <summary>
    /// The name fields default to literals, but Awake overwrites every one with the assigned clip's
    /// name, so all clip fields must be assigned.
    /// </summary>
    string showBowAnim;

    string hideBowIdleAnim = "HideBowIdle";
    public AnimationClip hideBowIdle;

    string hideBowAnim = "HideBow";
    public AnimationClip hideBow;

    string idleAnim = "Idle";
    public AnimationClip idle;

    string idleEndAnim = "IdleEnd";
    public AnimationClip idleEnd;

    string startTensingAnim = "StartTensing";
    public AnimationClip startTensing;

    string tensingAnim = "Tensing";
    public AnimationClip tensing;

    string tensingIdleAnim = "TensingIdle";
    public AnimationClip tensingIdle;

    string aimIdleAnim = "AimIdle";
    public AnimationClip aimIdle;

    string shootAnim = "Shoot";
    public AnimationClip shoot;

    string reloadAnim = "Reload";
    public AnimationClip reload;

    public CHARACTER_STATE currentState;
    CHARACTER_STATE previousState;

    private void Awake() {
        characterController = GetComponent<CharacterController>();
        // Requires a child named Model that carries the Animation component.
        characterAnim = transform.Find("Model").GetComponent<Animation>();
        GetAnimations();
    }

    void GetAnimations() {
        showBowAnim = showBow.name;
        hideBowIdleAnim = hideBowIdle.name;
        hideBowAnim = hideBow.name;
        idleAnim = idle.name;
        idleEndAnim = idleEnd.name;
        startTensingAnim = startTensing.name;
        tensingAnim = tensing.name;
        tensingIdleAnim = tensingIdle.name;
        aimIdleAnim = aimIdle.name;
        shootAnim = shoot.name;
        reloadAnim = reload.name;
    }

    public void ChangeState(CHARACTER_STATE state) {
        previousState = currentState;
        currentState = state;
        switch (state) {
            case CHARACTER_STATE.WAIT:
                // WAIT cancels pending wait chains, so a finishing animation cannot push the
                // character back into IDLE_TENSE.
                StopAllCoroutines();
                LaunchAnimation(hideBowAnim, 0.5f);
                break;
            case CHARACTER_STATE.READY:
                LaunchAnimation(showBowAnim, 0.5f);
                LaunchBowAnimation(characterController.bowScript.idleAnim);
                break;
            case CHARACTER_STATE.TENSE:
                LaunchAnimation(startTensingAnim);
                LaunchBowAnimation(characterController.bowScript.aimAnim);
                StartCoroutine(WaitForAnimationEnd(characterAnim, () => characterController.ChangeState(CHARACTER_STATE.IDLE_TENSE)));
                break;
            case CHARACTER_STATE.IDLE_TENSE:
                LaunchAnimation(aimIdleAnim);
                LaunchBowAnimation(characterController.bowScript.aimAnim);
                break;
            case CHARACTER_STATE.DISTENSE:
                LaunchAnimation(idleAnim, 0.5f);
                LaunchBowAnimation(characterController.bowScript.idleAnim);
                break;
            case CHARACTER_STATE.TENSING:
                // The tensing clip plays at 3x speed, while the bow's speed comes from
                // performanceTimeTense on the bow script.
                LaunchAnimation(tensingAnim, 0.3f, 3f);
                LaunchBowAnimation(characterController.bowScript.tenseAnim, 0.3f, characterController.bowScript.performanceTimeTense);
                break;
            case CHARACTER_STATE.SHOT_PREPARED:
                LaunchAnimation(tensingIdleAnim);
                break;
            case CHARACTER_STATE.SHOT:
                // SHOT animates only the bow, so the follow-up waits on the bow animation rather
                // than the character's.
                LaunchBowAnimation(characterController.bowScript.shootAnim);
                StartCoroutine(WaitForAnimationEnd(bowAnim, () => characterController.ChangeState(CHARACTER_STATE.PUT_DOWN_ARROW)));
                break;
            case CHARACTER_STATE.PUT_DOWN_ARROW:
                LaunchAnimation(reloadAnim);
                LaunchBowAnimation(characterController.bowScript.idleAnim);
                StartCoroutine(WaitForAnimationEnd(characterAnim, () => characterController.ChangeState(CHARACTER_STATE.IDLE_TENSE)));
                break;
            case CHARACTER_STATE.DEAD:
                // DEAD leaves the current animations untouched.
                break;
        }
    }

    void LaunchAnimation(string clipName, float fadeLength = 0.3f, float speed = 1f) {
        if (characterAnim != null) {
            // The speed is set on the clip's state before the crossfade; clipName has to be a clip
            // on this component for the indexer to return a state.
            characterAnim[clipName].speed = speed;
            characterAnim.CrossFade(clipName, fadeLength);
        }
    }

    void LaunchBowAnimation(string clipName, float fadeLength = 0.3f, float speed = 1f) {
        if (bowAnim != null) {
            bowAnim[clipName].speed = speed;
            bowAnim.CrossFade(clipName, fadeLength);
        }
    }

    /// <summary>
    /// Polls every 0.1 s, so the callback runs up to 0.1 s after the clip ends; if nothing is
    /// playing when the coroutine starts, the callback runs at once.
    /// </summary>
    IEnumerator WaitForAnimationEnd(Animation anim, Action callback) {
        WaitForSeconds waitCheck = new WaitForSeconds(0.1f);
        while(anim.isPlaying) {
            yield return waitCheck;
        }
        callback();
    }
}
