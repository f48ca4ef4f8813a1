/*
 * Once, at Start, moves source to target's world position; later movement of target is not
 * followed.
 */
using UnityEngine;

public class SynchronizerPosition : MonoBehaviour
{
    [SerializeField]
    private Transform source;
    [SerializeField]
    private Transform target;

    private void Start()
    {
        source.position = target.position;
    }
}
