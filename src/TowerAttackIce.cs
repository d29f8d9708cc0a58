/*
 * Ice tower attack that damages every tracked enemy at once. It plays its particle effect only if
 * at least one non-null enemy was hit, and plays the throw sound on every attack.
 */
using SmartLocalization;
using UnityEngine;

public class TowerAttackIce : TowerAttack {

  public ParticleSystem pSystem;

  public override void Start () {
    base.Start();
  }

  public override void Attack() {
    bool hasCaughtSomeone = false;
    for (int i = 0; i < enemies.Count; i++) {
      if (enemies[i] != null && enemies[i] != null) {
        enemies[i].GetDamageNormal(damage, tower.type);
        hasCaughtSomeone = true;
      }
    }

    if (hasCaughtSomeone) {
      pSystem.Play();
    }

    SoundManager.instance.PlayClip(throwSound, false);
  }
}
