/*
 * Projectile that homes on the object named Character, moving toward its current position and
 * spinning on each GameManager update while a looping flying sound plays. Touching the character's
 * trigger deals 1 damage and hides it. Touched knocks it away with physics and hides it after a
 * second. A character death or construction phase event hides it at once. Hiding stops the sound,
 * and OnDisable drops the event handlers. SetDamage(int, Vector3) resets position, physics,
 * indicator and sound for a reused instance.
 */
using System;
using System.Collections;
using UnityEngine;

public class ThrowableObject : MonoBehaviour 
{
    [Header("Sounds")]
    public AudioClip flyingSound;
    public AudioClip avoidSound;

    public float speedMove;

    protected int damage;
    protected Transform t;
    protected Transform tCharacter;
    /// <summary>
    /// Set by Touched to stop the scripted movement while physics carries the object away. Cleared
    /// again by SetDamage(int, Vector3).
    /// </summary>
    protected bool touchThrowable;

    public GameObject indicator;
    public GameObject model;
    public GameObject impact;
    [HideInInspector]
    public int flyingSoundChannel;
    public int throwAudioIndex;
    public int avoidThrowAudioIndex = 1;

    [HideInInspector]
    public ELEMENT_TYPE enemyType;

    public Vector3 rotationAxis = Vector3.right;
    public float rotationSpeed = 360;

    private Rigidbody rigBody;
    private Collider collider;
    private IndicatorAnimation indAnim;
    private MoveThrowable moveThrowable;
    protected Vector3 initPos = Vector3.zero;

    private bool FirstTime = true;
    private float distanceForTutorial = 4f;

    private void Awake()
    {
        useGUILayout = false;
    }

    private void OnEnable()
    {
        CharacterController.OnCharacterDead += this.DeactiveThis;
        StageInfo.OnConstructionPhaseStarted += this.DeactiveThis;
        GameManager.OnUpdate += this.DoUpdate;
    }

    private void OnDisable()
    {
        CharacterController.OnCharacterDead -= this.DeactiveThis;
        StageInfo.OnConstructionPhaseStarted -= this.DeactiveThis;
        GameManager.OnUpdate -= this.DoUpdate;
    }

    /// <summary>
    /// Start runs once per component, so it only aims the first flight. GameObject.Find gives null
    /// if no active object named Character exists, and reading its transform then throws.
    /// </summary>
    protected virtual void Start()
    {
        rigBody = GetComponent<Rigidbody>();
        collider = GetComponent<Collider>();
        indAnim = indicator.GetComponent<IndicatorAnimation>();
        moveThrowable = model.GetComponent<MoveThrowable>();
        t = GetComponent<Transform>();
        tCharacter = GameObject.Find("Character").transform;
        initPos = t.position;
        Vector3 v = (tCharacter.position - t.position).normalized;
        PlayThrowObjectAudio();
        rotateObject(v);
    }
    
    public virtual void translateObject(Vector3 v) {
        // Moves speedMove units per second in world space. With speedMove 5 and a 0.02 s frame,
        // that is 0.1 units. World space keeps the heading independent of the spin.
        t.Translate(Time.deltaTime * speedMove * v, Space.World);
    }

    public virtual void rotateObject(Vector3 v)
    {
        // Ignores v and faces the character directly.
        t.LookAt(tCharacter);
    }

    protected virtual void DoUpdate()
    {
        if (!touchThrowable)
            this.MoveThrowable();
    }

    public virtual void MoveThrowable()
    {
        // The direction is recomputed every frame, so the object follows a moving character.
        Vector3 v = (tCharacter.position - t.position).normalized;
        translateObject(v);

        // A zero axis turns spinning off. With the default right axis and a speed of 360, the
        // object turns once per second.
        if (rotationAxis != Vector3.zero)
        {
            transform.Rotate(rotationAxis * rotationSpeed * Time.deltaTime, Space.Self);
        }
    }

    public virtual void SetDamage(int d)
    {
        damage = d;
    }

    public virtual void SetDamage(int d, Vector3 pos)
    {
        damage = d;

        touchThrowable = false;
        if (indicator != null)
        {
            indicator.SetActive(true);
        }
        // Velocity is cleared while the body is still non-kinematic. Then the body is made
        // kinematic so only the scripted movement moves it. This relies on Start having cached
        // rigBody and collider.
        if (!rigBody.isKinematic)
        {
            rigBody.velocity = Vector3.zero;
        }
        rigBody.isKinematic = true;
        collider.enabled = true;
        transform.position = pos;

        if (indicator != null && indAnim != null)
        {
            indAnim.Reset();
        }else if (indicator != null) {
            indicator.SetActive(true);
        }

        PlayThrowObjectAudio();

        CustomSetDamageCode();
    }

    protected virtual void CustomSetDamageCode() {
        if (model != null && moveThrowable != null) {
            moveThrowable.Reset();
        }
    }

    public virtual void Touched()
    {
        // Stops only this component's coroutines, such as a delayed hide still pending from an
        // earlier touch.
        StopAllCoroutines();
        touchThrowable = true;      
        PlayAvoidThrowableObjectAudio();
        // Sets the global time scale back to 1, which affects every time-scaled system, not only
        // this object.
        Time.timeScale = 1f;
        CustomTouchCode();
    }

    protected virtual void CustomTouchCode()
    {
        if (indicator != null)
        {
            indicator.SetActive(false);
        }
        // Disabling the collider prevents a later trigger hit on the character. The impulse then
        // throws the object up and toward negative x, and it is hidden one second later.
        collider.enabled = false;
        rigBody.isKinematic = false;
        rigBody.AddForce(new Vector3(-1f, 2f, 0f), ForceMode.Impulse);
        StartCoroutine(DesactiveThis(1f));
    }
    
    protected void PlayThrowObjectAudio() {
        // The looping clip's channel is kept so it can be stopped when the object is avoided or
        // hidden.
        flyingSoundChannel = SoundManager.instance.PlayClip(flyingSound, true);
    }

    protected void PlayAvoidThrowableObjectAudio() {
        SoundManager.instance.StopChannel(flyingSoundChannel);
        SoundManager.instance.PlayClip(avoidSound, false);
    }
    
    protected virtual IEnumerator DesactiveThis(float time)
    {
        yield return new WaitForSeconds(time);
        DeactiveThis();
    }
    
	public virtual void OnTriggerEnter(Collider collider) {
        // The character is recognised by object name only.
        if (collider.name.Equals("Character"))
        {
            Utils.Log("Chocando con el player!");
            if (!LevelSettings.instance.characterController.IsDead())
            {
                // Damage is 1, tagged with the enemy type's name. The object hides even when the
                // character is already dead.
                LevelSettings.instance.characterController.GetDamage(1, enemyType.ToString());
            }

            DeactiveThis();
        }
    }

    private void DeactiveThis() {
        SoundManager.instance.StopChannel(flyingSoundChannel);
        gameObject.SetActive(false);
    }
}
