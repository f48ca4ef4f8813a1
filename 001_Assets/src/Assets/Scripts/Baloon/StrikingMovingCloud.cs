/*
 * Makes a striking cloud that also drifts left and right around its starting x while its animator
 * is enabled, turning back at randomMove units either side.
 */
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    public class StrikingMovingCloud : StrikingCloud
    {
        [SerializeField]
        [Range(0, 100), Tooltip("Случайное перемещение по оси х")]
        private float randomMove = 3f;

        [SerializeField]
        [Range(0, 100), Tooltip("Период перемещения")]
        private float movePeriod = 2f;

        private float initialX;
        private float xMin;
        private float xMax;
        private float speed;
        private bool currentDirection; // true - вправо, false - влево

        protected override void Start()
        {
            base.Start();

            initialX = X;
            // The step is a random share of randomMove, times the frame time at Start, divided by
            // movePeriod; a draw of 3 with 0.02 s and period 2 gives 0.03 per physics step.
            speed = Random.Range(0, randomMove) * Time.deltaTime / movePeriod;
            xMin = initialX - randomMove;
            xMax = initialX + randomMove;
            // The integer Random.Range(-1, 1) returns -1 or 0, so each starting direction has an
            // even chance.
            currentDirection = Random.Range(-1, 1) >= 0;
        }

        private float X
        {
            get => transform.position.x;
            set => transform.position = new Vector3(value, transform.position.y, transform.position.z);
        }

        protected void FixedUpdate()
        {
            if (!animator.enabled)
                return;

            X = currentDirection ? X + speed : X - speed;

            // The step that crosses a bound is kept and only the direction flips, so the cloud can
            // sit slightly past xMin or xMax.
            if (X >= xMax || X <= xMin)
            {
                currentDirection = !currentDirection;
                return;
            }
        }

        protected override void LateUpdate()
        {
            MakeVisible();
        }
    }
}
