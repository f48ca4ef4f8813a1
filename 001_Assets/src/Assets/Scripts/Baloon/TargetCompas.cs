using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    /// <summary>
    /// Shows an arrow toward the nearest target ahead of the balloon on x while that target is off
    /// camera.
    /// </summary>
    public class TargetCompas : MonoBehaviour
    {
        public class Target
        {
            public GameObject GameObject;
            public Renderer Renderer;
            public ISwitch Switch;

            public float X
            {
                get { return GameObject.transform.position.x; }
            }

            public bool IsVisible
            {
                get { return Renderer != null && Renderer.isVisible; }
            }

            public bool WassPassed(float x)
            {
                return x >= X;
            }

            public bool IsUnder(float y)
            {
                return y > GameObject.transform.position.y;
            }

            public Direction DirectionTo(Vector3 pos)
            {
                var dY = pos.y - GameObject.transform.position.y;
                // Targets within 25 units of the balloon's height count as straight ahead.
                if (Mathf.Abs(dY) < FORWARD_DELTA)
                    return Direction.Forward;
                // Balloon above the target gives Down, below gives Up.
                return dY > 0 ? Direction.Down : Direction.Up;
            }
        }

        public enum Direction
        {
            Up,
            Down,
            Forward,
            Nowhere
        }

        [SerializeField] private Switchable arrowUp;

        [SerializeField] private Switchable arrowDown;

        [SerializeField] private Switchable arrowForward;

        /// <summary>
        /// Vertical tolerance in world units for the Forward arrow.
        /// </summary>
        public const float FORWARD_DELTA = 25;

        public static TargetCompas Instance
        {
            get;
            private set;
        }

        public void AddTarget(Target target)
        {
            // Targets are keyed by x, so a second target at the same x is ignored.
            if (_targets.ContainsKey(target.X))
            {
                return;
            }
            _targets.Add(target.X, target);
        }

        public void RemoveTarget(float x)
        {
            _targets.Remove(x);
        }

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Sorted by x so the first unpassed entry is always the nearest target ahead.
        /// </summary>
        private SortedDictionary<float, Target> _targets = new SortedDictionary<float, Target>();

        private GameObject _targetObject;

        private Target currentTarget;

        private void Update()
        {
            CheckTargets();
        }

        /// <summary>
        /// Удаляем все цели
        /// </summary>
        public void Clear()
        {
            _targets.Clear();
            currentTarget = null;
        }

        private void CheckTargets()
        {
            var myPos = AirBaloonController.instance.transform.position;

            // Удаляем от левой границы цели, которые были пройдены
            var toRemove = new List<float>();
            // Reset every frame; it is found again from scratch.
            currentTarget = null;

            foreach (var target in _targets)
            {
                // Destroyed targets and those at or behind the balloon are dropped; the scan stops
                // at the first target still ahead.
                if (target.Value.GameObject == null || myPos.x >= target.Key)
                {
                    toRemove.Add(target.Key);
                }
                else
                {
                    currentTarget = target.Value;
                    break;
                }
            }

            // Removal is deferred because the dictionary cannot change while being enumerated.
            foreach (var key in toRemove)
            {
                if (_targets[key].GameObject != null)
                {
                    _targets[key].Switch.Switch(false);
                }

                _targets.Remove(key);
            }

            if (currentTarget == null) // Если текущая цель не найдена
            {
                Show(Direction.Nowhere);
                return;
            }

            // A visible target gets its own hint turned on and no arrow is shown.
            if (currentTarget.IsVisible)
            {
                currentTarget.Switch.Switch(true);
                Show(Direction.Nowhere);
            }
            else Show(currentTarget.DirectionTo(myPos)); // Если цель не попала в объектив камеры, то
            // показываем стрелку, указывающую в сторону цели
        }

        private void Show(Direction direction)
        {
            switch (direction)
            {
                case Direction.Nowhere:
                    arrowDown.Hide();
                    arrowUp.Hide();
                    arrowForward.Hide();
                    break;
                case Direction.Up:
                    arrowUp.Show();
                    arrowDown.Hide();
                    arrowForward.Hide();
                    break;
                case Direction.Down:
                    arrowDown.Show();
                    arrowUp.Hide();
                    arrowForward.Hide();
                    break;
                case Direction.Forward:
                    arrowDown.Hide();
                    arrowUp.Hide();
                    arrowForward.Show();
                    break;
            }
        }
    }
}
