/*
 * Drives the poison tower's model Animation and ties the spit animation to the tower's attack.
 * Start finds the child Model and appends its clip names to animations; the code treats index 0 as
 * idle and index 1 as the throw. It then adds an ExecuteAction event at 0.22 s to the throw clip.
 * PlayThrowAnimation registers SpitAction, which calls TowerAttackPoison.ThrowBullet, on the
 * AnimationEventController. When playback ends, LaunchAnimation calls EndSpitAnimationAction,
 * which ends the attack and crossfades back to idle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TowerAnimationPoison : TowerAnimation {

  public List<string> animations  = new List<string>(2);
  public int          throwAnimationIndex;
  public string       currentAnimationName = string.Empty;
  
  Animation animationController;
  AnimationEventController animationEventController;
  TowerAttackPoison towerAttack;
  Transform modelTransform;
  
  public void InitEventAnimation() {
    if (animationEventController != null) {
      // Index 1 must exist, so this needs Start to have collected at least two clip names first.
      AddAnimationEvent(animations[1], 0.22f);
    }
  }
  
  void Awake() {
    useGUILayout = false;
  }

  void Start() {
    modelTransform = transform.Find("Model");
    animationController = modelTransform.GetComponent<Animation>();
    animationEventController = modelTransform.GetComponent<AnimationEventController>();
    towerAttack = GetComponent<TowerAttackPoison>();
    foreach (AnimationState state in animationController) {
      animations.Add(state.name);
      animationController[state.name].layer = 1;
    }
    
    InitEventAnimation();  
  }

  public void PlayIdleAnimation() {
    if (currentAnimationName != animations[0]) {
      Utils.Log("IDLE");
      currentAnimationName = animations[0];

      animationController.CrossFade(currentAnimationName, 0.2f);
    }
  }

  public void PlayThrowAnimation() {
    // This guard keeps a throw already in progress from restarting. EndSpitAnimationAction clears
    // currentAnimationName so that the next call gets through.
    if (currentAnimationName != animations[1]) {
      Utils.Log("SPITTING");
      currentAnimationName = animations[1];

      animationEventController.SetAction(() => 
        this.SpitAction()
      );
      StartCoroutine(LaunchAnimation(currentAnimationName, 0.2f, this.EndSpitAnimationAction));
    }
  }

  public void Stop() {
    currentAnimationName = string.Empty;
    animationController.Stop();
  }
  
  protected void AddAnimationEvent(string name, float time) {
    Utils.Log("AddAnimationEvent");
    AnimationEvent evt = new AnimationEvent();
    evt.time = time;
    evt.functionName = "ExecuteAction";

    animationController[name].clip.AddEvent(evt);
  }

  protected IEnumerator LaunchAnimation(string animationName, 
                                        float crossFadeTime,
                                        Action endAnimationAction) {
    animationController.CrossFade(animationName, crossFadeTime);
    currentAnimationName = animationName;
    // Polls once per frame until no clip is playing, so the end action runs only after the
    // crossfade and the throw clip have both finished.
    while (animationController.isPlaying) {
      Utils.Log("[LaunchAnimation] nombre animacion: " + currentAnimationName);
      yield return null;
    }

    Utils.Log("END ANIMATION ACTION");
    endAnimationAction();
  }

  void SpitAction() {
    Utils.Log("TOOOOOMA GARGAJO AHI!");
    towerAttack.ThrowBullet();
  }

  void EndSpitAnimationAction() {
    Utils.Log("ACABO GARGAJO. ABSORVIENDO AGUA PARA GENERAR MAS");
    currentAnimationName = string.Empty;
    towerAttack.EndAttack();
    PlayIdleAnimation();
  }
}
