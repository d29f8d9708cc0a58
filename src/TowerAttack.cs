/*
 * Base attack loop for a tower, driven by GameManager.OnUpdate while the component is enabled. The
 * trigger collider, sized to radiusAttack in Start, adds and removes root objects tagged Enemy,
 * and the most recently added tracked enemy becomes attackedEnemy. UpdateAction counts currentTime
 * down from timeBetweenAttacks and calls IdleProcess meanwhile. Once the count reaches zero and a
 * target exists, it calls ResetAttack and then AttackProcess. Subclasses override Init, Attack,
 * AttackProcess and IdleProcess.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TowerAttack : MonoBehaviour {
  public float timeBetweenAttacks = 3.0f;
  protected float currentTime;
  public float  radiusAttack = 7.0f;
  [SerializeField]
  public Damage damage;
  public List<EnemyController> enemies;
  public List<EnemyController> enemiesSecundary;
  public EnemyController       attackedEnemy;
  
  protected bool               hasAttacked;
  protected EnemyController    enemy;
  TowerAnimation               towerAnimationScript;

  protected Towers             tower;

  public float ElapsedTime {
    get {
      return currentTime;
    }
  }

  [Header("Sounds")]
  public  AudioClip                throwSound;

  void Awake() {
    useGUILayout = false;
  }



  public virtual void Start () {
    towerAnimationScript = GetComponent<TowerAnimation>();
    tower = GetComponent<Towers>();
    GetComponent<SphereCollider>().radius = radiusAttack;
    enemies = new List<EnemyController>();
    attackedEnemy = null;
    enemy = null;
    // Starting at the full interval delays the first attack by timeBetweenAttacks, which is 3 s
    // with the default.
    currentTime = timeBetweenAttacks;
    Init();
  }

  void OnEnable() {
    GameManager.OnUpdate += this.DoUpdate;
  }

  void OnDisable() {
    GameManager.OnUpdate -= this.DoUpdate;
  }

  public virtual void OnTriggerEnter(Collider collider) {
    if (collider.transform.root.tag == "Enemy") {
      AddEnemy( collider.transform.root.gameObject.GetComponent<EnemyController>() );
    }
  }

  public virtual void OnTriggerExit(Collider collider) {
    if (collider.transform.root.tag == "Enemy") {
      RemoveEnemy(
        collider.transform.root.gameObject.GetComponent<EnemyController>()
      );
    }
  }

  public void EnemyDestroy(EnemyController enemy) {
    RemoveEnemy(enemy);
  }

  public virtual void AttackProcess() {
    if (LevelSettings.instance.characterController.IsDead() == false) {
      Utils.Log("Activo proceso de ataque " + Time.time);
      hasAttacked = true;
      Attack();
    }
  }

  public virtual void IdleProcess() {

  }

  public virtual void Attack() {
    towerAnimationScript.attackedEnemy = attackedEnemy;
    enemy.GetDamageNormal(damage, tower.type);
  }

  public virtual void Init() {

  }

  public virtual void ResetAttack() {

  }

  public void DoUpdate() {
    // Skips updates while the game is paused with a timeScale of 0.
    if (Time.timeScale != 0)
      UpdateAction();
  }

  public virtual void UpdateAction() {
    // Only hasAttacked restarts the countdown. If an override of AttackProcess does not set it,
    // currentTime stays at or below zero and AttackProcess runs on every update until something
    // does; the poison tower sets it in ThrowBullet.
    if (hasAttacked) {
      currentTime = timeBetweenAttacks;
      hasAttacked = false;
    }
    if (currentTime > 0) {
      currentTime -= Time.deltaTime;
      IdleProcess();
    } else {
      ClearDeadEnemy();
      if (attackedEnemy != null) {
        ResetAttack();
        AttackProcess();
      }
    }

    ClearNullEnemies();
  }

  protected virtual void ClearNullEnemies() {
    int enemiesCount = enemies.Count;
    // Unity's overloaded == treats destroyed objects as null, so this also drops destroyed
    // enemies, along with inactive and dead ones.
    enemies.RemoveAll((EnemyController trackedEnemy) => {
      return trackedEnemy == null || (!trackedEnemy.gameObject.activeSelf) || trackedEnemy.IsDead();
    });

    if (enemies.Count < enemiesCount)
      UpdateAttackedEnemy();
  }

  protected virtual void AddEnemy(EnemyController newEnemy) {
    if (enemies.Contains(newEnemy) == false) {
      enemies.Add(newEnemy);
      if (attackedEnemy == null) {
        UpdateAttackedEnemy();
      }
    }
  }

  protected virtual void RemoveEnemy(EnemyController deadEnemy) {
    if (enemies.Contains(deadEnemy)) {
      if (attackedEnemy == deadEnemy) {
        attackedEnemy = null;
        enemy = null;
      }

      enemies.Remove(deadEnemy);
      ClearNullEnemies();

      UpdateAttackedEnemy();
    }
  }

  protected void UpdateAttackedEnemy() {
    if (enemies.Count > 0) {
      // Targets the last entry, which is the most recently added enemy still tracked.
      attackedEnemy = enemies[enemies.Count - 1];
      enemy = attackedEnemy;
    } else {
      attackedEnemy = null;
      enemy = null;
    }
  }

  protected void ClearDeadEnemy() {
    if (enemy == null)
      return;

    if (enemy.IsDead()) {
      this.RemoveEnemy(attackedEnemy);
    }   
  }
}
