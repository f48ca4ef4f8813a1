using UnityEngine;

namespace Assets.Scripts.Baloon
{
    /// <summary>
    /// Hint that registers with the compass as soon as the object starts.
    /// </summary>
    public class PersistentHint : TargetHint
    {
        // Открывать сразу
        protected virtual void Start()
        {
            Show();
        }

        private void Update()
        {
            
        }
    }
}
