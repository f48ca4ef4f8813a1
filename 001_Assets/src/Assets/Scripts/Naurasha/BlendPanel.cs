using UnityEngine;

namespace Assets.Scripts.Naurasha
{
    /// <summary>
    /// The pH lab's bar: a blend of the lemonade colours that starts over after each reaction.
    /// </summary>
    public class BlendPanel : FreeModeBarController
    {
        public float BlendStartTime { get; private set; }

        public void RestartBlend()
        {
            ResetAnimation();
            BlendStartTime = Time.time;
        }
    }
}
