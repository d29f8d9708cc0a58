/*
 * Poison tower that turns its rotatingPoint toward attackedEnemy and fires one reused bullet. Init
 * creates the bullet hidden under bulletParent and subscribes HitEnemy to its hit event. When the
 * base countdown expires, AttackProcess keeps rotating and calls Attack once the facing error is
 * below angleToShoot. Attack starts the throw animation, whose SpitAction calls ThrowBullet to
 * detach and launch the bullet. EndAttack permits the next attack, and HitEnemy parks the bullet
 * back under bulletParent.
 */
using UnityEngine;

public class TowerAttackPoison : TowerAttack {

  public EnemyController   enemyToShot;
  public GameObject        bulletPrefab;
  public bool              canRotate = true;
  public Transform         rotatingPoint;
  public Transform         bulletParent;
  public float             speedRotation = 2.0f;
  public float             angleToShoot = 1.0f;
  
  TowerAnimationPoison     towerPoisonAnimation;
  GameObject               instantiatedBullet;
  ParticleSystemManager    bulletParticlesManager;
  BulletColliderManager    bulletColliderManager;
  LinearMove               bulletMover;
  Vector3                  lastPositionOfEnemyOutOfRange;
  Vector3 dirAttackedEnemy;
  Vector3 towerForward;
  Quaternion newRotation;
  
  
  float currentAngle;
  bool isAttacking;
  
  void Awake() {
    useGUILayout = false;
  }

  public override void Init() {
    CreateBullet();
    towerPoisonAnimation = GetComponent<TowerAnimationPoison>();
    Utils.Log("Init Poison Tower");
  }

  
  public override void AttackProcess() {
    if (attackedEnemy != null) {
      RotateTowardsEnemy();  
      // isAttacking blocks a new Attack while the throw animation runs; only EndAttack clears it.
      if (ConditionToAttack() && !isAttacking) {
        Utils.Log("Ataca...." + Time.time);
        Attack();     
      }
    }
  }

  public override void IdleProcess() {
    if (attackedEnemy != null) {
      RotateTowardsEnemy();
    }
  }

  public void ResetBullet() {
    instantiatedBullet.transform.position = bulletParent.position;
    instantiatedBullet.transform.localRotation = Quaternion.identity;
    instantiatedBullet.transform.parent = bulletParent;
  }

  public void ThrowBullet() {
    Utils.Log("Lanzo la bola " + Time.time);
    Vector3 posEnemyToShot;
    // If the target left range or changed during the animation, the bullet flies to the position
    // that RemoveEnemy recorded. Either way, it aims one unit above that position.
    if (enemyToShot == attackedEnemy && enemyToShot != null) {
      Utils.Log("Disparo a enemigo que estaba siguiendo");
      posEnemyToShot = enemyToShot.transform.position + Vector3.up;
    } else {
      Utils.Log("Disparo a enemigo que se largo!");
      posEnemyToShot = lastPositionOfEnemyOutOfRange + Vector3.up;
    }
    bulletColliderManager.Reset();
    bulletParticlesManager.Play();
    instantiatedBullet.transform.parent = null;
    instantiatedBullet.transform.position = bulletParent.position;
    instantiatedBullet.transform.rotation = Quaternion.identity;
    instantiatedBullet.SetActive(true);
    bulletMover.Init(posEnemyToShot);
    // Setting hasAttacked here is what makes the base UpdateAction restart the cooldown.
    hasAttacked = true;
  }

  protected void HitEnemy() {
    Utils.Log("ENEMIGO GOLPEADO! PARO ANIMACION");
    bulletParticlesManager.Stop();
    bulletMover.Stop();
    ResetBullet();
  }
   
  protected override void RemoveEnemy(EnemyController deadEnemy) {
    // Any removal, even of an enemy that is not the target, clears enemyToShot and records the
    // current target's position. base.RemoveEnemy runs only while a target exists.
    enemyToShot = null;
    if (attackedEnemy != null) {
      lastPositionOfEnemyOutOfRange = attackedEnemy.transform.position; 
      base.RemoveEnemy(deadEnemy); 
    }
  }

  protected void CreateBullet() {
    instantiatedBullet = Instantiate(bulletPrefab);
    instantiatedBullet.SetActive(false);
    bulletParticlesManager = instantiatedBullet.GetComponent<ParticleSystemManager>();
    bulletMover = instantiatedBullet.GetComponent<LinearMove>();
    bulletColliderManager = instantiatedBullet.GetComponent<BulletColliderManager>();
    bulletColliderManager.damage = damage;
    bulletColliderManager.HitEvent += HitEnemy;
    ResetBullet();
    bulletColliderManager.towerType = tower.type;
  }

  void RotateTowardsEnemy() {
    dirAttackedEnemy = attackedEnemy.transform.position - rotatingPoint.position;
    dirAttackedEnemy.y = 0;
    newRotation = Quaternion.LookRotation(dirAttackedEnemy, Vector3.forward);
    // The +90° yaw here cancels the -90° turn applied to rotatingPoint.forward below, so
    // currentAngle measures the enemy direction against the way the rotated point actually aims.
    newRotation.eulerAngles = new Vector3(0, newRotation.eulerAngles.y + 90,0);
    towerForward = Quaternion.AngleAxis(-90, Vector3.up) * rotatingPoint.forward;
    currentAngle = Vector3.Angle(dirAttackedEnemy.normalized, towerForward);
    // Turns at most speedRotation degrees per second. At the default of 2, a 90° turn takes 45 s.
    rotatingPoint.rotation = Quaternion.RotateTowards(rotatingPoint.rotation, newRotation, Time.deltaTime * speedRotation);
    Debug.DrawRay(rotatingPoint.position, dirAttackedEnemy.normalized * radiusAttack, Color.red);
    Debug.DrawRay(rotatingPoint.position, towerForward * radiusAttack, Color.cyan);
      
  }

  bool ConditionToAttack() {
    return Mathf.Abs(currentAngle) < angleToShoot;
  }

  public override void Attack() {
    towerPoisonAnimation.PlayThrowAnimation();
    enemyToShot = attackedEnemy;
    bulletParticlesManager.Play();
    Utils.Log("Attack de la torre de veneno...." + Time.time);
    SoundManager.instance.PlayClip(throwSound, false);
    isAttacking = true;
  }
  
  public void EndAttack() {
    isAttacking = false;
  }

}
