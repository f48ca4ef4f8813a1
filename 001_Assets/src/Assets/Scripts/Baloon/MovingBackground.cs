using UnityEngine;
using Assets.Scripts.Baloon;

namespace Assets.Scripts.Baloon
{
    public class MovingBackground : MonoBehaviour
    {
        float speed = 3;
        Animator thisAnimator;

        void Start()
        {
            thisAnimator = GetComponent<Animator>();
        }

        void Update()
        {
            // Scaled by the balloon speed; the Animator applies frame time itself.
            float animSpeed = speed * AirBaloonController.instance.Speed;
            thisAnimator.SetFloat("BaloonSpeed", animSpeed);
            thisAnimator.speed = animSpeed;
        }
    }
}
