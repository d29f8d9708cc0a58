/*
 * Fires the linked barrel's Explode when an object tagged Arrow that carries an Arrow component
 * enters this trigger.
 */
using UnityEngine;

public class ExplosiveListener : MonoBehaviour {

    public ExplosiveBarrelLogic explosiveBarrel;
    
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Arrow"))
        {
            Arrow arrow = other.gameObject.GetComponent<Arrow>();
            if (arrow != null)
            {
                explosiveBarrel.Explode();
            }
        }
    }
}
