/*
 * A white cloud that drifts back and forth along x around its starting position and knocks the
 * balloon back on contact. Start records the start x and picks a random speed and direction, and
 * FixedUpdate moves by that speed only while the animator is enabled. Configure reads a
 * comma-separated settings string. Entering the trigger always applies the push through
 * AirBaloonController and a control-disabling coroutine. Leaving the trigger applies it again only
 * if another white cloud is near the balloon.
 */
using System.Globalization;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.Baloon
{
    public class CloudWhite : GafAnimControlBaloon, IConfigurable
    {
        [SerializeField, Tooltip("Время отталкивания"), Range(0, 2)]
        private float pushTime = 1f;
        [SerializeField, Tooltip("Случайное перемещение по оси х"), Range(0, 100)]
        private float randomMove = 3f;
        [SerializeField, Tooltip("Период перемещения"), Range(0, 100)]
        private float movePeriod = 0.5f;
        private float initialX;
        private float randomScale = 1.4f;
        private float minScale = 0.7f;
        private float pushDistance = 2.1f;
        private float xMin, xMax;        // Range of x values
        private float speed;
        private bool currentDirection;
        private const char DELIMITER = ',';

        //проверка окружения, если рядом облако, то позволить сбить скорость
        private Collider[] collidersInSphere = new Collider[10];
        private int numberOfColliders;

        protected override void Start()
        {
            base.Start();

            initialX = X;

            // Time.deltaTime is read once here, so the per-step amount is fixed at Start. For
            // example, a random value of 2, a deltaTime of 0.02 and a movePeriod of 0.5 give 0.02
            // units per FixedUpdate.
            speed = Random.Range(0, randomMove) * Time.deltaTime * movePeriod;
            xMin = initialX - randomMove;
            xMax = initialX + randomMove;
            // The integer overload excludes its maximum, so this returns -1 or 0 and each
            // direction is equally likely; true means moving toward +x.
            currentDirection = Random.Range(-1, 1) >= 0;
        }

        private float X
        {
            get { return transform.position.x; }
            set
            {
                transform.position = new Vector3(value, transform.position.y, transform.position.z);
            }
        }

        /// <summary>
        /// Searches a 5-unit sphere around the balloon, not around this cloud, and sees only as
        /// many colliders as the 10-slot buffer holds.
        /// </summary>
        private bool CheckEnvironmentAroundCloud
        {
            get
            {
                numberOfColliders = Physics.OverlapSphereNonAlloc(AirBaloonController.instance.gameObject.transform.position, 5f, collidersInSphere);
                for (int i = 0; i < numberOfColliders; i++)
                {
                    CloudWhite cloud = collidersInSphere[i].GetComponent<CloudWhite>();
                    if (cloud != null && cloud != this)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private void FixedUpdate()
        {
            if (!animator.enabled)
            {
                return;
            }
            X = currentDirection ? X + speed : X - speed;

            // The check runs after the step, so x can pass a bound by up to one step before the
            // direction flips and the next step moves it back.
            if ((X >= xMax) || (X <= xMin))
            {
                currentDirection = !currentDirection; //change direction    
            }
        }

        private void LateUpdate()
        {
            MakeVisible();
        }

        private void AcceptSettingsCloud()
        {
            // Float Random.Range includes both ends; x and y are scaled by the same factor and z
            // is kept.
            float randomScaleX = UnityEngine.Random.Range(minScale, randomScale);
            transform.localScale = new Vector3(transform.localScale.x * randomScaleX, transform.localScale.y * randomScaleX, transform.localScale.z);
        }
        /// <summary>
        /// The format is "minScale[,randomScale[,pushDistance]]", parsed with the invariant
        /// culture. The random rescale runs only when all three values are present; shorter strings
        /// return early without rescaling. For example, "0.8,1.2,3" scales the cloud by a factor in
        /// [0.8, 1.2] and sets the push distance to 3.
        /// </summary>
        public void Configure(string config)
        {
            string[] configs = config.Split(DELIMITER);

            minScale = float.Parse(configs[0], CultureInfo.InvariantCulture);
            if (configs.Length == 1)
                return;
            randomScale = float.Parse(configs[1], CultureInfo.InvariantCulture);
            if (configs.Length == 2)
                return;
            pushDistance = float.Parse(configs[2], CultureInfo.InvariantCulture);

            AcceptSettingsCloud();
        }

        public void Reset()
        {

        }

        private void ExecuteAfterCollision()
        {
            AirBaloonController.instance.ChangesAfterCollisionWithCloud(pushDistance, pushTime);
            // Restarts the period during which craft control is disabled, with pushTime as its
            // length.
            StopCoroutine(nameof(ArcadeSensorConnector.Instance.DisableControlCraft));
            StartCoroutine(ArcadeSensorConnector.Instance.DisableControlCraft(pushTime));
        }


        public void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Baloon"))
            {
                return;
            }
            AudioManager.instance.Play("Cloud hit");
            ExecuteAfterCollision();
        }

        public void OnTriggerExit(Collider other)
        {

            if (!other.CompareTag("Baloon"))
            {
                return;
            }
            // On exit the push is repeated only when another white cloud is around the balloon, so
            // drifting from one cloud into a neighbouring one keeps pushing.
            if (!CheckEnvironmentAroundCloud)
            {
                return;
            }

            ExecuteAfterCollision();
        }
    }
}
