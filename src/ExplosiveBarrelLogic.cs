/*
 * Blows up a barrel: plays effect and sound, releases its broken parts, damages enemies with
 * colliders on the HitNormal layer within explosionRadious, then hands removal to
 * StrategicObject.DestroyStrategic.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExplosiveBarrelLogic : MonoBehaviour {

    public EjectParts parts;
    [SerializeField]
    public Damage damage;

    private StrategicObject strategic;

    private int[] hittableLayers;
	private Collider[] objectsInRange;	
	private int hittableLayersMask;

    [Header("Sounds")]
    public AudioClip explodeSound;

    public float explosionRadious = 4f;

	void Awake ()
	{
        useGUILayout = false;
        strategic = GetComponent<StrategicObject>();

        hittableLayers = new[] { LayerMask.NameToLayer("HitNormal") };
        foreach (var hittableLayer in hittableLayers)
        {
            // Sets one bit per layer index to build the OverlapSphere mask.
            hittableLayersMask |= 1 << hittableLayer;
        }
	}

    public void Explode()
    {
        LevelSettings.instance.fxManager.PlayOneShot(FX_TYPE.EXPLOSIVE_EXPLODE, transform.position);
        SoundManager.instance.PlayClip(explodeSound, false);

        parts.gameObject.SetActive(true);
        parts.EjectBroken(true);

        objectsInRange = Physics.OverlapSphere(transform.position, explosionRadious, hittableLayersMask);
        List<EnemyController> ecs = new List<EnemyController>();
        foreach (Collider target in objectsInRange)
        {
            EnemyController ec = target.transform.root.GetComponent<EnemyController>();
            if (ec != null && ec.gameObject.activeSelf && target.transform.root.CompareTag("Enemy") && !ecs.Contains(ec))
            {
                ecs.Add(ec);
                ec.GetDamageNormal(damage, ELEMENT_TYPE.NO_ITEM);
            }
        }
        strategic.DestroyStrategic();
        
    }
}
