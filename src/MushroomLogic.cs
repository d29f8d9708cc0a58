/*
 * Runs a mushroom trap that grows in, attacks enemies inside its sphere trigger a limited number
 * of times with a recharge between, then shrinks away and frees its base. Start sets up the
 * trigger and animations, then calls CustomUpdate every timeCustomUpdate seconds to start attacks,
 * count recharge and prune the enemy list. DoUpdate, fed by GameManager.OnUpdate, scales the
 * object during fade in and fade out and ends with StrategicObject.DestroyStrategic. Trigger
 * callbacks add and remove enemies through ModifyEnemyInList, which keeps enemyDetected in step
 * with the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MushroomLogic : MonoBehaviour {

	public float radius = 5f;
	public float timeToRecharge = 5f;

	public Damage damage;
	public int totalAttacks = 3;
	/// <summary>
	/// Attacks started so far; raised in CustomUpdate and compared with totalAttacks.
	/// </summary>
	private int currentAttack;

	public bool readyAttack = true;
	public Animation animationMushroom;

	/// <summary>
	/// Seconds of recharge accumulated in steps of timeCustomUpdate.
	/// </summary>
	public float currentRecharge;

    [Header("Sounds")]
    public AudioClip attackSound;

	public bool 				enemyDetected = false;
	public List<EnemyController> enemies;
    private List<EnemyController> enemiesBackup;

    public float timeFade = 1.5f;
    private bool faceInFlag;
    private bool faceOutFlag;
    private float currentTimeFade;

    /// <summary>
    /// Tick length of the CustomUpdate loop and the amount each tick adds to currentRecharge.
    /// </summary>
    private float timeCustomUpdate = 0.5f;

    private StrategicObject strategic;

    void Awake()
    {
        useGUILayout = false;
        strategic = GetComponent<StrategicObject>();
    }

	IEnumerator Start () 
	{
        GetComponent<SphereCollider>().radius = radius;
        enemies = new List<EnemyController>(6);
        enemiesBackup = new List<EnemyController>(6);
        // With the legacy Animation component a higher layer takes precedence, so Attack_Seta on
        // layer 2 overrides the layer 1 clips while it plays.
        animationMushroom["Fade_Seta"].layer = 1;
        animationMushroom["Iddle_Seta"].layer = 1;
        animationMushroom["Attack_Seta"].layer = 2;

        faceInFlag = true;
        transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        animationMushroom.Play("Fade_Seta");

        WaitForSeconds wait = new WaitForSeconds(timeCustomUpdate);
        // Loops for the object's lifetime; Unity stops the coroutine when the object is disabled
        // or destroyed.
        while (true)
        {
            yield return wait;
            CustomUpdate();
        }
	}

    void OnEnable()
    {
        GameManager.OnUpdate += DoUpdate;
    }

    void OnDisable()
    {
        GameManager.OnUpdate -= DoUpdate;
    }

    private void DoUpdate()
    {
        if (faceInFlag)
        {
            currentTimeFade += Time.deltaTime;
            if (currentTimeFade >= timeFade)
            {
                transform.localScale = new Vector3(1f, 1f, 1f);
                faceInFlag = false;
                animationMushroom.CrossFade("Iddle_Seta", 0.2f);
                currentTimeFade = 0;
            }
            else
            {
                // Scale grows linearly from zero: with timeFade 1.5, after 0.75 s the scale is
                // 0.5.
                transform.localScale = new Vector3(currentTimeFade / timeFade, currentTimeFade / timeFade, currentTimeFade / timeFade);
            }

        }

        if (faceOutFlag)
        {
            currentTimeFade += Time.deltaTime;
            if (currentTimeFade >= timeFade)
            {
                transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
                faceOutFlag = false;
                // Fade out ends by handing removal to StrategicObject, which destroys this object.
                strategic.DestroyStrategic();
                return;
            }
            else
            {
                transform.localScale = new Vector3(1f - (currentTimeFade / timeFade), 1f - (currentTimeFade / timeFade), 1f - (currentTimeFade / timeFade));
            }
        }
    }

    private void CustomUpdate()
    {   
        if(readyAttack && enemyDetected)
        {
            if(currentAttack < totalAttacks && IsThereSomeEnemyToAttack())
            {
                // StartCoroutine runs Attack up to its first wait at once, and currentAttack is
                // raised right after, so Attack's final check already counts this attack: with
                // totalAttacks 3, the third attack sees 3 and starts fade out.
                StartCoroutine(Attack());           
                currentAttack++;
                readyAttack = false;
            }            
        }
        else if(!readyAttack)
        {
            // Recharge counts in ticks: timeToRecharge 5 with 0.5 s ticks needs ten ticks after
            // the attack starts.
            currentRecharge += timeCustomUpdate;
            if(currentRecharge >= timeToRecharge)
            {
                readyAttack = true;
                currentRecharge = 0;
            }
        }     

        //Limpieaza Null de Enemy controllers
        enemiesBackup.Clear();
        foreach (EnemyController ec in enemies)
        {
            if (ec != null && ec.gameObject.activeSelf && !ec.IsDead())
            {
                enemiesBackup.Add(ec);
            }
        }
        // An empty pruned list clears enemyDetected, so no attack starts until an enemy enters
        // again.
        if (enemiesBackup.Count == 0)
        {
            enemyDetected = false;
        }
        enemies.Clear();
        enemies.AddRange(enemiesBackup);
    }

    private IEnumerator Attack()
    {
        if (enemies.Count == 0)
            yield break;

        if(IsThereSomeEnemyToAttack())
        {
            animationMushroom.CrossFade("Attack_Seta", 0.2f);
            yield return new WaitForSeconds(0.5f);
            LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.MUSHROOM_SMOKE, transform.position);
            SoundManager.instance.PlayClip(attackSound, false);
            
            yield return new WaitForSeconds(0.5f);
        
            // Dead enemies are gathered and removed after the loop, since removing from enemies
            // while enumerating it would throw.
            List<EnemyController> ecs = new List<EnemyController>();
            foreach (EnemyController ec in enemies)
            {
                if (ec != null)
                {
                    ec.GetDamageNormal(damage, ELEMENT_TYPE.NO_ITEM);
                    if (ec.IsDead())
                    {
                        ecs.Add(ec);
                    }
                }
            }
            foreach (EnemyController ec in ecs)
            {
                ModifyEnemyInList(ec, false);
            }      
            if (currentAttack >= totalAttacks)
            {
                if (strategic.baseElement != null)
                    strategic.baseElement.GetComponent<BoxCollider>().enabled = true;
                faceOutFlag = true;
            }
        }
    }

    private bool IsThereSomeEnemyToAttack()
    {
        foreach (EnemyController ec in enemies)
        {
            if (ec != null)
                return true;
        }
        return false;
    }

    void OnTriggerEnter(Collider other)
    {
        // Unlike the barricade, this checks the tag on the collider's own object, not on its root.
        if (other.gameObject.CompareTag("Enemy"))
        {
            EnemyController enemyController = other.gameObject.transform.root.GetComponent<EnemyController>();
            ModifyEnemyInList(enemyController, true);
        }
    }
	
	void OnTriggerExit(Collider other)
    {
		if (other.gameObject.CompareTag("Enemy"))
        {
			EnemyController enemyController = other.gameObject.transform.root.GetComponent<EnemyController>();
            ModifyEnemyInList(enemyController, false);
		}
	}
    
	void ModifyEnemyInList(EnemyController currentEnemyDetected, bool addElement)
    {
        // Adding sets enemyDetected and removing the last entry clears it; adding a listed enemy
        // or removing an absent one does nothing.
        lock(enemies)
        {
            if(!addElement)
            {
                if(enemies.Contains(currentEnemyDetected)) 
                {
                    enemies.Remove(currentEnemyDetected);
                    if (enemies.Count == 0)
                        enemyDetected = false;
                }
            } else {
                if(!enemies.Contains(currentEnemyDetected))
                {
                    enemies.Add(currentEnemyDetected);
                    if(!enemyDetected)
                        enemyDetected = true;
                }
            }
        }
    }

}
