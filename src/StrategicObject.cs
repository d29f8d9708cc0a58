/*
 * Common behaviour for placed strategic objects such as barricades, barrels and mushrooms that sit
 * on a BaseElement: it ends their emerge movement, opens the delete panel on touch, and handles
 * both removal by the player and destruction in play.
 */
using UnityEngine;

public class StrategicObject : ItemPrize {

    public ELEMENT_TYPE type;

    [HideInInspector]
    public BaseElement baseElement;

    [Header("Sounds")]
    public AudioClip destructSound;

    /// <summary>
    /// Target of the emerge movement; stays at the origin unless SetFinishPos is called.
    /// </summary>
    private Vector3 finishPos = Vector3.zero;
    public bool emerge = true;

    void Awake()
    {
        useGUILayout = false;
    }

    public void SetFinishPos(Vector3 v)
    {
        finishPos = v;
    }

    void OnEnable ()
    {
        GameManager.OnUpdate += DoUpdate;
    }
    
    void OnDisable () 
    {
        GameManager.OnUpdate -= DoUpdate;
    }

    public void DoUpdate()
    {
        // Once within 0.1 units of finishPos, emerge ends; for a barricade that position becomes
        // its shake centre.
        if (emerge && Vector3.Distance(transform.position, finishPos) < 0.1f)
        {
            if (type.Equals(ELEMENT_TYPE.STRATEGIC_BARRICADE))
            {                
                GetComponent<BarricadeLogic>().SetInitPos(finishPos);
            }
            emerge = false;
        }   
    }

    public void Touched()
    {
        if(!LevelSettings.instance.guiManager.buildYourTowers.activeSelf)
        {
            Utils.Log("Open Panel Construct");
            LevelSettings.instance.guiManager.ActivateDeleteStrategicPanel(this, baseElement);
        }
    }

    public void RemoveStrategic()
    {
        // Player removal refunds half the prize by integer division (prize 25 gives 12) and
        // restarts construction; DestroyStrategic instead credits the full prize to the wave and
        // marks construction finished.
        UserManager.instance.ModifyEctoplasm(prize/2);

        LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.SMOKE_CONSTRUCTION, transform.position);
        baseElement.gameObject.SetActive(true);
        baseElement.ConstructionStarted();
        SoundManager.instance.PlayClip(destructSound, false);

        // Records the tower name as GachaItem level plus type, with power and cost, for the
        // TowerDestroyed analytics event.
        PersistentDataObject.instance.SetString(STRING_PARAMS.towerName, GetComponent<GachaItem>().level + "-" +type.ToString());
        PersistentDataObject.instance.SetInt(INT_PARAMS.towerPower, 1);
        PersistentDataObject.instance.SetInt(INT_PARAMS.towerCost, prize);
        AnalyticsManager.instance.TowerDestroyed();

        Destroy(gameObject);
    }

    public void DestroyStrategic()
    {
        UserManager.instance.UpdateEctoplasmWave(prize);
        LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.SMOKE_CONSTRUCTION, transform.position);
        baseElement.gameObject.SetActive(true);
        baseElement.ConstructionFinished();
        SoundManager.instance.PlayClip(destructSound, false);
        Destroy(gameObject);
    }

}
