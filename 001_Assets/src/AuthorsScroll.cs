/*
 * Empty component: Start and Update have no bodies, so attaching it does nothing.
 */
using UnityEngine;

public class AuthorsScroll : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {

    }
}
