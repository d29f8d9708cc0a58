/*
 * Throws a child piece off as a physics body and later puts it back in place, hidden. Awake saves
 * its local pose. Eject detaches it, adds a box collider, enables gravity and kicks it, then after
 * timeDestroy seconds DestroyThis undoes all of that and deactivates it. ForceDestroy does the
 * same undo at once, and Init shows it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VisorEject : MonoBehaviour
{
    public PhysicMaterial pMaterial;
    Transform thisParent;
    Transform thisTransform;
    Rigidbody thisRigidbody;
    bool ejected;
    public float timeDestroy = 2f;
    public Vector3 forceEject = new Vector3(2f, 6f, -2.5f);
    public Vector3 forceTorque = new Vector3(-2f, -3.5f, 4f);
    Vector3 localPositionSave = Vector3.zero;
    Quaternion localRotationSave = Quaternion.identity;

    void Awake()
    {
        useGUILayout = false;
        thisTransform = transform;
        thisRigidbody = GetComponent<Rigidbody>();

        localPositionSave = transform.localPosition;
        localRotationSave = transform.localRotation;
    }

    public void Init()
    {
        gameObject.SetActive(true);
    }

    public void ForceDestroy()
    {
        if (gameObject.activeSelf && ejected)
        {
            thisRigidbody.useGravity = false;
            thisRigidbody.velocity = Vector3.zero;
            thisRigidbody.angularVelocity = Vector3.zero;

            Destroy(GetComponent<Collider>());
            thisTransform.parent = thisParent;
            thisTransform.localPosition = localPositionSave;
            thisTransform.localRotation = localRotationSave;

            ejected = false;
            // Deactivating the object stops the pending DestroyThis coroutine, so the restore does
            // not run a second time.
            gameObject.SetActive(false);
        }
    }

    public void Eject()
    {
        ejected = true;
        thisParent = thisTransform.parent;
        thisTransform.parent = null;
        gameObject.AddComponent<BoxCollider>();
        gameObject.GetComponent<BoxCollider>().material = pMaterial;

        thisRigidbody.useGravity = true;
        // VelocityChange ignores mass, so forceEject and forceTorque are added directly as
        // velocity and angular velocity.
        thisRigidbody.AddForce(forceEject, ForceMode.VelocityChange);
        thisRigidbody.AddTorque(forceTorque, ForceMode.VelocityChange);

        // ejected is already true here, so only activeSelf matters; Unity cannot start a coroutine
        // on an inactive object.
        if (gameObject.activeSelf && ejected)
        {
            StartCoroutine(DestroyThis(timeDestroy));
        }
    }

    IEnumerator DestroyThis(float t)
    {
        yield return new WaitForSeconds(t);
        thisRigidbody.useGravity = false;
        thisRigidbody.velocity = Vector3.zero;
        thisRigidbody.angularVelocity = Vector3.zero;
        
        Destroy(GetComponent<Collider>());
        thisTransform.parent = thisParent;
        thisTransform.localPosition = localPositionSave;
        thisTransform.localRotation = localRotationSave;

        ejected = false;
        gameObject.SetActive(false);
    }
}
