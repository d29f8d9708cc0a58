/*
 * Adds nothing, so it inherits the empty base ChangeState and ChangeWayPoint.
 */
using UnityEngine;


public class FraileController : EnemyController 
{
   
}
