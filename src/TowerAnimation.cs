/*
 * Base for tower animation scripts; it holds the enemy the tower is attacking.
 */
using UnityEngine;

public abstract class TowerAnimation : MonoBehaviour {

  public EnemyController attackedEnemy;

  void Awake() {
    useGUILayout = false;
  }
}
