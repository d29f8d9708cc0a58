/*
 * Breaks an object apart. EjectBroken detaches each child transform found active in Awake, gives
 * each one a Rigidbody, and pushes and spins it at random. After timeDestroy seconds it either
 * destroys the pieces and the root, or puts each piece directly under this transform with its
 * saved local pose and deactivates the root. Poses are saved by child name in two dictionaries
 * during EjectBroken, and the restore coroutine reads them back. So EjectBroken must run before
 * any restore can find its entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EjectParts : MonoBehaviour 
{
    public float force;
    public float torque;
    /// <summary>
    /// Filled once in Awake by GetComponentsInChildren. That call also returns this object's own
    /// transform, which is why EjectBroken skips self.
    /// </summary>
    private Transform[] shieldParts;
    private Transform thisParent;
    private Rigidbody body;
    public float timeDestroy = 2f;

    private Vector3 vOne = new Vector3(1f, 1f, 1f);
    /// <summary>
    /// Poses are keyed by child name. Children sharing a name share one entry, so the last one
    /// visited wins.
    /// </summary>
    private Dictionary<string, Vector3> initPositions = new Dictionary<string, Vector3>();
    private Dictionary<string, Quaternion> initRotations = new Dictionary<string, Quaternion>();

    private void Awake()
    {
        useGUILayout = false;

        shieldParts = GetComponentsInChildren<Transform>();
        body = GetComponent<Rigidbody>(); 
    }

    public void Init()
    {       
        gameObject.SetActive(true);
    }

    public void EjectBroken(bool destroyFlag)
    {        
        Rigidbody r;       
        foreach (Transform child in shieldParts)
        {           
            // Recorded before detaching, while localPosition is still relative to the original
            // parent. Every call to EjectBroken overwrites the previous record.
            initPositions[child.name] = child.localPosition;
            initRotations[child.name] = child.localRotation;

            if (child != transform)
            {
                r = child.GetComponent<Rigidbody>();
                // A part that already has a Rigidbody may have had gravity turned off by an
                // earlier restore, so gravity is switched back on. A newly added Rigidbody starts
                // with gravity on.
                if (r == null)
                {
                    r = child.gameObject.AddComponent<Rigidbody>();
                }
                else {
                    r.useGravity = true;
                }
                // Detaching to the scene root lets each part fly on its own instead of following
                // this transform.
                child.parent = null;
                // The explosion is centred on this object with a 5 unit radius. Parts close to the
                // centre get close to the full force, and parts beyond 5 units get none.
                r.AddExplosionForce(force, transform.position, 5f);
                // Random impulse of up to 1 per axis, then a random torque impulse of up to torque
                // per axis, so the pieces scatter differently each time.
                r.AddForce(CalculateRandomness(vOne), ForceMode.Impulse);
                r.AddTorque(CalculateRandomness(vOne * torque), ForceMode.Impulse);
            
                // Each part gets its own timer of timeDestroy seconds. With destroyFlag false, the
                // part is restored rather than destroyed.
                if (destroyFlag)
                {
                    StartCoroutine(DestroyThis(timeDestroy, child.gameObject));                    
                }
                else
                {
                    StartCoroutine(DesactiveThis(timeDestroy, child.gameObject));
                }         
            }           
        }

        // The root's own timer is only started while it is active.
        if (gameObject.activeSelf)
        {
            if (destroyFlag)
            {
                StartCoroutine(DestroyThis(timeDestroy, gameObject));
            }
            else
            {
                StartCoroutine(DesactiveThis(timeDestroy));
            }
        }        
    }
    
    private IEnumerator DestroyThisOne(float t)
    {
        yield return new WaitForSeconds(t);
        Destroy(gameObject);
    }
  
    private IEnumerator DesactiveThisOne(float t)
    {
        yield return new WaitForSeconds(t);
        body.velocity = Vector3.zero;
        body.angularVelocity = Vector3.zero;
        body.useGravity = false;
        transform.parent = thisParent;
        transform.localPosition = initPositions[name];
        transform.localRotation = initRotations[name];
        if (transform.Find("Shield") != null)
        {
            foreach (Transform child in transform.Find("Shield"))
            {
                Destroy(child.gameObject);
            }
        }
        gameObject.SetActive(false);
    }

    private IEnumerator DesactiveThis(float t)
    {        
        yield return new WaitForSeconds(t);
        // One frame more, so the parts' timers of the same length have all run first.
        yield return null;
        gameObject.SetActive(false);
    }

    private IEnumerator DestroyThis(float t, GameObject target)
    {
        yield return new WaitForSeconds(t);
        Destroy(target);
    }

    private IEnumerator DesactiveThis(float t, GameObject part)
    {
        yield return new WaitForSeconds(t);
        // Objects attached under a part named Shield are destroyed before the part is reused.
        if (part.name.Equals("Shield"))
        {
            foreach (Transform child in part.transform)
            {
                Destroy(child.gameObject);
            }
        }

        Rigidbody r = part.GetComponent<Rigidbody>();        
        
        if (r == null)
        {
            r = gameObject.AddComponent<Rigidbody>();
        }
        // Velocities are cleared and gravity is turned off so the piece stays where it is put
        // back.
        r.velocity = Vector3.zero;
        r.angularVelocity = Vector3.zero;        
        r.useGravity = false;        
        // Reparents directly under this transform and applies the pose saved by EjectBroken.
        part.transform.parent = transform;
        part.transform.localPosition = initPositions[part.name];
        part.transform.localRotation = initRotations[part.name];
    }

    private Vector3 CalculateRandomness(Vector3 range)
    {
        // Each axis is drawn on its own from -range to +range. For example, range (2, 2, 2) can
        // give (-1.3, 0.4, 2).
        return new Vector3(
            UnityEngine.Random.Range(-range.x, range.x),
            UnityEngine.Random.Range(-range.y, range.y),
            UnityEngine.Random.Range(-range.z, range.z)
        );
    }
}
