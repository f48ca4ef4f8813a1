using UnityEngine;

namespace Assets.Scripts.Baloon
{
    /// <summary>
    /// Hint that registers its target with the compass and blinks when the compass switches it on.
    /// </summary>
    public class TargetHint : Blink, IMovable
    {
        [SerializeField] protected GameObject target;

        [SerializeField] protected Renderer _renderer;

        /// <summary>
        /// NaN until first shown; it keeps the key used at registration because the target may
        /// later move.
        /// </summary>
        private float registeredX = float.NaN;

        public override void Show()
        {
            TargetCompas.Instance.AddTarget(new TargetCompas.Target {GameObject = target, Renderer = _renderer, Switch = this});
            // The key is the x at registration; RemoveTarget needs this same value.
            registeredX = target.transform.position.x;
        }

        public override void Hide()
        {
            TargetCompas.Instance.RemoveTarget(registeredX);
            base.Hide();
        }

        public void AfterMove()
        {
            // Пока не инициализирован X нет смысла проверять
            if (float.IsNaN(registeredX))
                return;

            // Any move after registration removes it from the compass, since its key would no
            // longer match its position.
            Hide();
        }

        public override void Switch(bool on)
        {
            if (on)
            {
                // Already-shown hints are not restarted on repeated switch-on from each compass
                // frame.
                if (isShown)
                    return;
                base.Show();
            }
            else base.Hide();
        }

        private void Update()
        {
            
        }
    }
}
