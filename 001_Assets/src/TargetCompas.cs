/*
 * Points an arrow toward the nearest target still ahead of the balloon. Targets sit in a
 * SortedDictionary keyed by their x position, so the first entry not yet passed is the nearest one
 * ahead. Each frame, passed or destroyed targets are dropped and switched off, and a visible
 * current target is switched on with the arrows hidden. An off-screen target gets an up, down or
 * forward arrow chosen from the vertical gap.
 */
using System.Collections.Generic;
using UnityEngine;

public class TargetCompas : MonoBehaviour
{
    /// <summary>
    /// Keyed by x at registration; two targets cannot share an x, and AddTarget ignores the later
    /// one.
    /// </summary>
    private SortedDictionary<float, Target> _targets = new SortedDictionary<float, Target>();

    [SerializeField] private Switchable arrowUp = default;
    [SerializeField] private Switchable arrowDown = default;
    [SerializeField] private Switchable arrowForward = default;

    public const float FORWARD_DELTA = 25;

    private GameObject _targetObject;
    private Target currentTarget;

    public class Target
    {
        public GameObject GameObject;
        public Renderer Renderer;
        public ISwitch Switch;

        public float X => GameObject.transform.position.x;
        public bool IsVisible => Renderer != null && Renderer.isVisible;

        public bool WassPassed(float x) => x >= X;

        public bool IsUnder(float y) => y > GameObject.transform.position.y;

        /// <summary>
        /// With FORWARD_DELTA 25 and the balloon at y 100: a target at y 90 gives delta 10, so
        /// Forward; one at y 60 gives 40, so Down; one at y 140 gives -40, so Up.
        /// </summary>
        public Direction DirectionTo(Vector3 pos)
        {
            var deltaY = pos.y - GameObject.transform.position.y;
            if (Mathf.Abs(deltaY) < FORWARD_DELTA)
            {
                return Direction.Forward;
            }

            if (deltaY > 0)
            {
                return Direction.Down;
            }

            return Direction.Up;
        }
    }

    public enum Direction
    {
        Up,
        Down,
        Forward,
        Nowhere,
    }

    public static TargetCompas Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public void AddTarget(Target target)
    {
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

    private void Update()
    {
        CheckTargets();
    }

    public void Clear()
    {
        _targets.Clear();
        currentTarget = null;
    }

    private void CheckTargets()
    {
        var position = AirBaloonController.instance.transform.position;
        List<float> removings = new List<float>();

        // Ascending key order means the loop stops at the first target whose x is still ahead;
        // every entry before it was passed or destroyed.
        currentTarget = null;
        foreach (var targetKv in _targets)
        {
            if (targetKv.Value.GameObject == null || position.x >= targetKv.Key)
            {
                removings.Add(targetKv.Key);
                continue;
            }

            currentTarget = targetKv.Value;
            break;
        }
        
        // Removal runs after the loop because a dictionary cannot be modified while it is being
        // enumerated; targets whose object is destroyed are not switched.
        foreach (var removing in removings)
        {
            if (_targets[removing].GameObject != null)
            {
                _targets[removing].Switch.Switch(false);
            }

            _targets.Remove(removing);
        }
        
        if (currentTarget == null)
        {
            Show(Direction.Nowhere);
            return;
        }

        // A visible target is switched on every frame while the arrows stay hidden.
        if (currentTarget.IsVisible)
        {
            currentTarget.Switch.Switch(true);
            Show(Direction.Nowhere);
            return;
        }

        Show(currentTarget.DirectionTo(position));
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
