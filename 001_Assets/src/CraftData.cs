/*
 * Serialized data for other code to read: an id plus lists of effect objects and animators.
 */
using System.Collections.Generic;
using UnityEngine;

public class CraftData : MonoBehaviour
{
    [SerializeField]
    internal string id;

    [SerializeField]
    internal List<GameObject> craftEffects;

    [SerializeField]
    internal List<Animator> craftAnimators;
}
