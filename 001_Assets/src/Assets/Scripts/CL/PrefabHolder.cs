/*
 * Empty MonoBehaviour with no members or behaviour of its own.
 */
using UnityEngine;

namespace Assets.Scripts.CL {
    public class PrefabHolder : MonoBehaviour {
    }
}
