/*
 * Lightning enemy whose behaviour comes entirely from EnemyCloud.
 */
using Assets.Scripts.Baloon;
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    public class Lightning : EnemyCloud
    {
    }
}
