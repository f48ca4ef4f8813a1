/*
 * The base for harmful clouds. When a "Baloon"-tagged collider enters, it plays a hit sound,
 * builds a push vector from the chosen PushDirection, and passes push time, damage and that vector
 * to AirBaloonController. While control is disabled on the sensor connector, the push is forced
 * straight down. Subclasses may override PushDistance and OnTriggerEnter.
 */
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    public class EnemyCloud : GafAnimControlBaloon
    {
        [SerializeField, Tooltip("При столкновении шар будет отброшен на заданное расстояние"), Range(0, 50)]
        protected float pushDistance = 5f;
        [SerializeField, Tooltip("Время отбрасывания шара, сек"), Range(0, 2)]
        private float pushTime = .15f;
        [SerializeField, Tooltip("Урон здоровью шара при столкновении"), Range(0, 100)]
        private float
            damageToHelth = 10;
        [Header("Настройки"), Tooltip("Тип отталкивания. FromCenter - из центра во всех направлениях. Down180Degree - вниз. VerticalDown - строго вниз. VerticalUp - строго вверх")]
        public PushDirection PushDirection;

        protected Vector3 pushVector = Vector3.zero;

        public virtual float PushDistance {
            get
            {
                return pushDistance;
            }
        }
        protected float PushTime => pushTime;
        protected float DamageToHelth => damageToHelth;

        /// <summary>
        /// Reads the pushDistance field rather than the PushDistance property, and z is always 1.
        /// For FromCenter with the cloud at (0,0), the balloon at (3,4) and a distance of 5, the
        /// vector is (3,4,1). Down180Degree clamps y to at most 0, so the same case gives (3,0,1).
        /// </summary>
        protected void ChangePushVector(PushDirection pushDirection)
        {
            switch (pushDirection)
            {
                case PushDirection.FromCenter:
                    pushVector = (AirBaloonController.instance.transform.position - transform.position).normalized * pushDistance;
                    pushVector = new Vector3(pushVector.x, pushVector.y, 1);
                    break;
                case PushDirection.Down180Degree:
                    pushVector = (AirBaloonController.instance.transform.position - transform.position).normalized * pushDistance;
                    pushVector = new Vector3(pushVector.x, Mathf.Min(0, pushVector.y), 1);
                    break;
                case PushDirection.VerticalDown:
                    pushVector = new Vector3(0, -pushDistance, 1);
                    break;
                case PushDirection.VerticalUp:
                    pushVector = new Vector3(0, pushDistance, 1);
                    break;
                default:
                    // Enum values not listed above throw.
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        public virtual void OnTriggerEnter(Collider other)
        {

            if (!other.CompareTag("Baloon"))
            {
                return;
            }
            AudioManager.instance.Play("Black cloud hit");
            ChangePushVector(ArcadeSensorConnector.Instance.disableControl ? PushDirection.VerticalDown : PushDirection);
            AirBaloonController.instance.ChangesAfterCollisionWithEnemy(pushTime, damageToHelth, pushVector);
        }
    }
}
