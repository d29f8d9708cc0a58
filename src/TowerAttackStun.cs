/*
 * Stun tower that, on each attack with a target, plays the model's attack clip and the throw sound
 * and sends the WaveStun toward the target. Init configures the wave and hides it until the first
 * attack.
 */
using UnityEngine;

public class TowerAttackStun : TowerAttack {

  public WaveStun waveStun;
  public float distanceWave;
  public float speedWave;
  public Animation animationModel;
	
  void Awake() {
    useGUILayout = false;
  }

  public override void Init() {
    waveStun.InitData(distanceWave, damage, speedWave);
    waveStun.gameObject.SetActive(false);
  }

  public override void Attack() {
    if (attackedEnemy != null) {
      animationModel.Play("TowerStunAttack");
      SoundManager.instance.PlayClip(throwSound, false);
      waveStun.gameObject.SetActive(true);
      waveStun.MoveWaveTo(attackedEnemy.transform.position);
    }
  }
}
