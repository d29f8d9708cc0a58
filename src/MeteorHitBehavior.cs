/*
 * Hides a meteor as soon as its BulletColliderManager raises HitEvent. Start subscribes the
 * handler, which starts a coroutine only while the object is active, and that coroutine
 * deactivates the object at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BulletColliderManager))]
public class MeteorHitBehavior : MonoBehaviour {
  
  BulletColliderManager meteorColliderManager;

  void Awake() {
    useGUILayout = false;
  }

  void Start () {
    meteorColliderManager = GetComponent<BulletColliderManager>();
    meteorColliderManager.HitEvent += LaunchHitBehavior;
  }
  
  void LaunchHitBehavior() {
    if (gameObject.activeSelf) {
        StartCoroutine(HitBehavior());
    }
  }

  IEnumerator HitBehavior() {
    gameObject.SetActive(false);
    yield return null;
  }
}
