/*
 * Makes a wind zone that scales the balloon's top speed by speedInWind percent on entry. On exit,
 * it waits until no Wind collider is near the balloon before telling the controller the wind has
 * ended.
 */
using Assets.Scripts.Baloon;
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    public class Wind : GafAnimControlBaloon
    {
        [Header("Настройки")]
        /// <summary>
        /// При попадании в ветер максимальная скорость шара будет изменена. 25% - в 4 раза медленнее, 50% - в 2 раза медленнее, 200 - в 2 раза быстрее
        /// </summary>
        [Tooltip("При попадании в ветер максимальная скорость шара будет изменена. 25% - в 4 раза медленнее, 50% - в 2 раза медленнее, 200 - в 2 раза быстрее")]
        [SerializeField]
        [Range(-400, 400)]
        private float speedInWind = 50f;
        /// <summary>
        /// This is a fixed buffer for the overlap query, so at most ten nearby colliders are
        /// examined.
        /// </summary>
        private Collider[] collidersInSphere = new Collider[10];
        private int numberOfColliders;

        public float SpeedInWind => speedInWind;

        private bool CheckEnvironmentAroundWind
        {
            get
            {
                // The 5-unit sphere is centred on the balloon, so any Wind collider within that
                // range, including this one, keeps the check true.
                numberOfColliders = Physics.OverlapSphereNonAlloc(AirBaloonController.instance.gameObject.transform.position, 5f, collidersInSphere);

                for (int i = 0; i < numberOfColliders; i++)
                {
                    if (collidersInSphere[i].GetComponent<Wind>() != null)
                        return true;
                }

                return false;
            }
        }

        protected virtual void LateUpdate()
        {
            MakeVisible();
        }

        public void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Baloon"))
                return;

            AudioManager.instance.Play("Wind up");
            AirBaloonController.instance.ChangesAfterCollisionWithWind(speedInWind);
        }

        public void OnTriggerExit(Collider other)
        {
            if (!other.CompareTag("Baloon"))
                return;

            ExecuteWhenExitWind();
        }

        private void ExecuteWhenExitWind()
        {
            if (CheckEnvironmentAroundWind)
            {
                // Rechecks every 0.25 s until no wind is near, so moving from one zone straight
                // into another does not end the wind effect in between.
                Invoke(nameof(ExecuteWhenExitWind), 0.25f);
                return;
            }

            AirBaloonController.instance.StartInvokeAfterWind();
        }
    }
}
