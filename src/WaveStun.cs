/*
 * Moving wave that damages each enemy once per launch. InitData stores speed, range and damage.
 * MoveWaveTo clears the hit list, records the start point and aims at the target. DoUpdate then
 * runs from GameManager.OnUpdate while the wave is active. It moves the wave until it is farther
 * than distanceWave from the start, then snaps it back and deactivates it.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaveStun : MonoBehaviour {

  public  AudioClip                hitSound;
  float                            speedWave;
  float                            distanceWave;
  Damage                           damageWave;
  Vector3                          initPos = Vector3.zero;
  List<EnemyController>            enemies = new List<EnemyController>();
  Vector3                          directionEnemy;
  bool                             moving = false;
  Transform                        transformWave;
  ParticleSystem                   particles;

  void Awake() {
    useGUILayout = false;
    particles = GetComponent<ParticleSystem>();
  }

  void OnEnable() {
    GameManager.OnUpdate += this.DoUpdate;
  }

  void OnDisable() {
    GameManager.OnUpdate -= this.DoUpdate;
  }

  public void InitData(float distance, Damage damage, float speed) {
    speedWave = speed;
    distanceWave = distance;
    damageWave = damage;
    initPos = transform.position;
    transformWave = transform;
  }

  public void MoveWaveTo(Vector3 finishPos) {
    enemies.Clear();
    initPos = transform.position;
    moving = true;
    directionEnemy = finishPos - this.transformWave.position;
    transformWave.LookAt(finishPos, Vector3.up);
  }

  void DoUpdate() {
    if (moving) {
      // The step scales with the unnormalized vector to the target, so speed grows with the
      // target's distance. For example, a target 4 units away at a speedWave of 2 gives 8 units
      // per second.
      transformWave.Translate(directionEnemy * Time.deltaTime * speedWave, Space.World);
      Utils.Log("Distance: " + Vector3.Distance(initPos, transformWave.position));
      if (Vector3.Distance(this.initPos, this.transformWave.position) > distanceWave) {
        Utils.Log("InitPos: " + initPos);       
        Utils.Log("TransformWave: " + transformWave.position);       
        moving = false;
        transformWave.position = initPos; 
        particles.Clear();
        gameObject.SetActive(false);
      }
    }
  }

  void OnTriggerEnter(Collider other) {
    Utils.Log("He Chocado con: " + other.name);
    if (other.CompareTag("Enemy")) {
      EnemyController enemy = other.transform.root.GetComponent<EnemyController>();
      // The hit list, cleared by MoveWaveTo, keeps an enemy with several colliders or repeated
      // triggers from being damaged twice in one launch.
      if (enemy != null && !enemies.Contains(enemy)) {
        SoundManager.instance.PlayClip(hitSound, false);
        enemy.GetDamageNormal(damageWave, ELEMENT_TYPE.NO_ITEM);
        enemies.Add(enemy);
      }
    }
  }
}
