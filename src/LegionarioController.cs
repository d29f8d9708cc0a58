/*
 * Declares an enemy type that keeps every inherited EnemyController behaviour unchanged.
 */
using UnityEngine;

public class LegionarioController : EnemyController
{

}
