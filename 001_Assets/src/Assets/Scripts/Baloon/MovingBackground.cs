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
            // Multiplied by frame time, so the animation speed changes with the frame rate as well
            // as the balloon speed.
            float animSpeed = speed * AirBaloonController.instance.Speed * Time.deltaTime;
            thisAnimator.SetFloat("BaloonSpeed", animSpeed);
            thisAnimator.speed = animSpeed;
        }
    }
}
