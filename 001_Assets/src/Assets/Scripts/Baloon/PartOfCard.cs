/*
 * Acts as an artefact piece pickup. A balloon body part entering the trigger plays the artifact
 * sound and hands this object to the controller.
 */
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    public class PartOfCard : MonoBehaviour
    {
        public void OnTriggerEnter(Collider other)
        {
            if (AirBaloonController.instance.BODY_TAGS.Any(other.CompareTag))
            {
                AudioManager.instance.Play("Artifact");
                AirBaloonController.instance.TakePartOfArtefact(gameObject);
            }
        }
    }
}
