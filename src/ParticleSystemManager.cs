/*
 * Plays or stops every ParticleSystem under this object together. Start refills partSystems from
 * the children, replacing any Inspector value, and Stop also clears live particles and rewinds
 * their time to zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ParticleSystemManager : MonoBehaviour {

  public ParticleSystem[] partSystems;
  void Awake() {
    useGUILayout = false;
  }

  public void Play() {
    foreach (ParticleSystem prt in partSystems) {
      prt.Play();
    }
  }

  public void Stop () {
    foreach (ParticleSystem prt in partSystems) {
      prt.Clear();
      prt.Stop();
      prt.time = 0;
    }
  }

  void Start() {
    partSystems = GetComponentsInChildren<ParticleSystem>();
  }
	
  IEnumerator StopWhenFinish() {
    yield return null;
  }
}
