/*
 * Carries the id assigned to an artifact part; comets and the controller write it, and collection
 * reads it.
 */
using UnityEngine;

public class PartsOfArtifactData : MonoBehaviour
{
    [SerializeField] internal string id;
}
