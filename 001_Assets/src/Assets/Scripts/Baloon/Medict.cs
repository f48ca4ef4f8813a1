/*
 * Acts as a med kit pickup. When a collider tagged as a balloon body part enters, it plays the
 * aid-kit sound and passes itself and the heal percentage to the balloon controller.
 */
using Assets.Scripts.Baloon;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    public class Medict : MonoBehaviour
    {
        [Header("Настройки")]

        /// <summary>
        /// На сколько % будет увеличено здоровье
        /// </summary>
        [Tooltip("На сколько % будет увеличено здоровье")]
        [SerializeField, Range(0, 100)]
        private int addHelth = 10;


        public void OnTriggerEnter(Collider other)
        {
            if (AirBaloonController.instance.BODY_TAGS.Any(other.CompareTag))
            {
                AudioManager.instance.Play("Aid Kit");
                AirBaloonController.instance.TakeMedKit(gameObject, addHelth);
            }
        }
    }
}
