/*
 * A cloud enemy whose whole behaviour comes unchanged from EnemyCloud.
 */
using UnityEngine;

public class Lightning : EnemyCloud
{
    
}
