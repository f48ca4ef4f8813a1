/*
 * Flashes a message with a sound for COOLDOWN seconds each time Show is called.
 */
namespace Assets.Scripts.CL.UI
{
    using System.Collections;
    using UnityEngine;

    public class EndOfScrollingEventDisplayer : MonoBehaviour
    {
        [SerializeField]
        private GameObject msgObject;

        [SerializeField]
        private AudioSource audioSource;

        private const float COOLDOWN = 1;

        public void Show()
        {
            msgObject.gameObject.SetActive(true);
            StartCoroutine(ShowEndOfScrollEvent());
        }

        IEnumerator ShowEndOfScrollEvent()
        {
            audioSource.Play();
            // WaitForSeconds runs on scaled time, so a zero time scale keeps the message up.
            yield return new WaitForSeconds(COOLDOWN);
            msgObject.gameObject.SetActive(false);
        }

    }
}
