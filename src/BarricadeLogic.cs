/*
 * Keeps a barricade's hit points, swaps its damage-stage model as they drop, shakes it on each
 * hit, and tracks the enemies held at it. Start indexes the children under "Model" by a health
 * fraction. GetDamage either shows the model for the new fraction and starts a shake or, at zero
 * or below, releases every tracked enemy and hands off to StrategicObject.DestroyStrategic.
 * DoUpdate, driven by GameManager.OnUpdate, jitters the position while shaking and prunes the
 * enemy list. StrategicObject calls SetInitPos once the barricade reaches its resting place, so
 * shakes settle there.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BarricadeLogic : MonoBehaviour {

	/// <summary>
	/// Enemies currently stopped at this barricade; filled by OnTriggerEnter and pruned each
	/// DoUpdate of null, inactive or dead entries.
	/// </summary>
	public List <EnemyController> enemies;
    private List<EnemyController> enemiesBackup;

	public int resistance;
	/// <summary>
	/// Copied from resistance in Start and used as the denominator of the health fraction in
	/// GetDamage.
	/// </summary>
	private int resistanceMax;

	public float timeShake 		= 0.5f;
	public float amplitudeShake = 0.075f;

    private bool shaking;
    /// <summary>
    /// Centre the shake jitters around and returns to; captured in Start and replaced by
    /// SetInitPos.
    /// </summary>
    private Vector3 initPos;

    /// <summary>
    /// Maps a health fraction to a child of "Model": with 4 children the keys are 1, 0.75, 0.5 and
    /// 0.25, and the first child, key 1, starts active.
    /// </summary>
    private Hashtable models = new Hashtable();
    private GameObject modelActive;

    private ParticleSystem smoke;
    private GameObject elementBroken;

    [Header("Sounds")]
    public AudioClip destroySound;
    public AudioClip[] breakSounds;
    private SoundManager soundManager;

    private StrategicObject strategic;

	void Awake () 
	{
		useGUILayout = false;
        strategic = GetComponent<StrategicObject>();
	}

    void Start() 
    {
        soundManager = SoundManager.instance;
        smoke = transform.Find("Polvo").GetComponent<ParticleSystem>();
        elementBroken = transform.Find("TrozosBarricada").gameObject;
        enemies = new List<EnemyController>();
        enemiesBackup = new List<EnemyController>();
        initPos = transform.position;

        int i = 0;
        foreach (Transform child in transform.Find("Model"))
        {   
            float key = transform.Find("Model").childCount - i;
            key = key / transform.Find("Model").childCount;
            models.Add(key, child.gameObject);
            if (i == 0)
                modelActive = child.gameObject;
            i++;
        }
        resistanceMax = resistance;
    }

    void OnEnable()
    {
        GameManager.OnUpdate += DoUpdate;
    }

    void OnDisable()
    {
        GameManager.OnUpdate -= DoUpdate;
    }

    public void SetInitPos(Vector3 v)
    {
        initPos = v;
    }

    public void Destroy() 
	{
		resistance = 0;
        NotifyDestroyToEnemy();
	}

    public void GetDamage(int damage)
    {
        Utils.Log("Barricade Get Damaged");
        resistance -= damage;
        if (resistance <= 0)
        {
            NotifyDestroyToEnemy();
           
        }
        else
        {         
            float percent = (float)resistance / (float)resistanceMax;
            float minor = float.MaxValue;
            GameObject next = null;
            // Picks the smallest key strictly above the current fraction: resistance 60 of 100
            // gives 0.6, keys 1 and 0.75 qualify, so the 0.75 child shows. Smoke plays only when
            // the model actually changes.
            foreach (float key in models.Keys)
            {
                if (percent < key && key < minor)
                {
                    minor = key;
                    next = (GameObject)models[key];
                }
            }
            if(next != null && next != modelActive)
            {
                modelActive.SetActive(false);
                modelActive = next;
                modelActive.SetActive(true);
                smoke.Play();
            }
            soundManager.PlayClip(breakSounds[Random.Range(0, breakSounds.Length)], false);
            StartCoroutine(Shake(timeShake));
        }
    }

    /// <summary>
    /// A shake that is already running is not extended; a later call only waits zero seconds and
    /// ends.
    /// </summary>
    private IEnumerator Shake(float time)
    {
        if(!shaking)
        {
            shaking = true;
            yield return new WaitForSeconds(time);
            transform.position = initPos;
            shaking = false;
        }
        else
        {
            yield return new WaitForSeconds(0);
        }
    }

    public void NotifyDestroyToEnemy()
    {      
        // Enemies are released before DestroyStrategic removes the object; null entries are
        // skipped.
        foreach (EnemyController ec in enemies)
        {
            if (ec != null)
            {
                ec.ExitFromBarricade(this);
            }
        }
        smoke.Play();
        elementBroken.SetActive(true);
        elementBroken.GetComponent<EjectParts>().EjectBroken(true);
        soundManager.PlayClip(destroySound, false);
        strategic.DestroyStrategic();
    }

    private void DoUpdate()
    {
        if (shaking)
        {
            this.transform.position = initPos + (Random.insideUnitSphere * amplitudeShake);
        }

        //Limpieaza Null de Enemy controllers
        if (enemiesBackup != null)
        {
            enemiesBackup.Clear();
            foreach (EnemyController ec in enemies)
            {
                if (ec != null && ec.gameObject.activeSelf && !ec.IsDead())
                {
                    enemiesBackup.Add(ec);
                }
            }
            // Filtering into enemiesBackup and copying back avoids removing from enemies while
            // enumerating it.
            enemies.Clear();
            enemies.AddRange(enemiesBackup);
        }
    }

    void OnTriggerEnter(Collider collider) 
	{
		if(collider.transform.root.CompareTag("Enemy")) 
		{
            Vector3 pos1 = collider.transform.position;
            // Registers the enemy only if a point one unit along its forward is nearer the
            // barricade, so it is heading toward it; the Contains check keeps EnterInBarricade to
            // once per enemy.
            Vector3 pos2 = collider.transform.position + collider.transform.forward;  
            if (Vector3.Distance(pos1, transform.position) > Vector3.Distance(pos2, transform.position))
            {
                EnemyController enemyController = collider.transform.root.GetComponent<EnemyController>();
                if (!enemies.Contains(enemyController))
                {
                    enemies.Add(enemyController);
                    enemyController.EnterInBarricade(this);
                }
            }           
		}
	}

}
