/*
 * Makes a hammer shake in place and then hide itself when its BulletColliderManager raises
 * HitEvent. Start subscribes LaunchHitBehavior, which saves the current position, schedules
 * EndShake after timeShake and, while active, starts HitBehavior. HitBehavior turns off rotation
 * and physics, jitters around the saved position until shaking is cleared, waits timeToDeactivate,
 * restores the position and deactivates the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BulletColliderManager))]
[RequireComponent (typeof(Rigidbody))]
[RequireComponent(typeof(Rotator))]
public class HammerHitBehavior : MonoBehaviour {

  bool shaking = false;
  Vector3 initPos;
  BulletColliderManager hammerColliderManager;
  Rigidbody hammerRigidBody;
  Rotator hammerRotator;

  public float timeToDeactivate = 0.5f;
  public float timeShake = 0.5f;
  public float timeBetweenShakes = 0.1f;
  public float amplitudeShake = 0.075f;

  void Awake() {
    useGUILayout = false;
  }

  void Start () {
    hammerRotator = GetComponent<Rotator>();
    hammerRigidBody = GetComponent<Rigidbody>();
    hammerColliderManager = GetComponent<BulletColliderManager>();
    hammerColliderManager.HitEvent += LaunchHitBehavior;
  }

  void LaunchHitBehavior() {
    shaking = true;
    initPos = transform.position;
    Invoke("EndShake", timeShake);
    if (gameObject.activeSelf) StartCoroutine(HitBehavior());
  }

  IEnumerator HitBehavior() {
    Utils.ShakeCamera(0.5f, 100, 90.0f, 0.1f);
    hammerRotator.enabled = false;
    hammerRigidBody.isKinematic = true;
    transform.position = this.initPos;
    WaitForSeconds waitBetweenShakes = new WaitForSeconds(timeBetweenShakes);
    // EndShake, scheduled by Invoke, is the only thing that ends this loop. With the defaults of
    // 0.1 s between shakes and 0.5 s of shaking, about five random offsets of up to 0.075 units
    // are applied.
    while (shaking) {
      yield return waitBetweenShakes;
      transform.position = this.initPos + Random.insideUnitSphere * amplitudeShake;
    }

    yield return new WaitForSeconds(timeToDeactivate);
    transform.position = initPos;
    gameObject.SetActive(false);
    hammerRotator.enabled = true;
  }

  void EndShake(){
    shaking = false;
  }
}
