/*
 * Keeps one shared instance holding a cursor flag that starts true and is flipped by two public
 * methods; a later instance replaces the shared one only while PreloaderContent.outOfAccount is
 * set.
 */
using UnityEngine;

namespace CL.UI
{
    public class NclCursorFreezer : MonoBehaviour
    {
        public static NclCursorFreezer Instance;
        public bool IsCursorFree { get; private set; } = true;
        
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else if (PreloaderContent.outOfAccount)
            {
                Instance = this;
            }
            else
            {
                // Only the duplicate's game object is destroyed, and the existing Instance stays
                // in place.
                Destroy(gameObject);
            }
        }

        public void UnfreezeCursorImage()
        {
            IsCursorFree = true;
        }
     
        public void FreezeCursorImage()
        {
            IsCursorFree = false;
        }
    }
}
