/*
 * A trigger on an enemy path. When a collider whose root is tagged Enemy enters it, the root's
 * EnemyController is handed this waypoint through ChangeWayPoint, unless that enemy is dead.
 */
using UnityEngine;

public class WayPointLogic : MonoBehaviour {

    public ENEMY_STATE exitState = ENEMY_STATE.MOVING;

    #region Methods
    // Use this for initialization
    void Awake()
    {
        useGUILayout = false;
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.transform.root.CompareTag("Enemy"))
        {
            EnemyController controller = collider.transform.root.GetComponent<EnemyController>();

            if (!controller.IsDead())
            {
                controller.ChangeWayPoint(this);
            }
        }
    }
    #endregion
}
