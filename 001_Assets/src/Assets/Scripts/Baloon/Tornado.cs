/*
 * Makes a tornado enemy cloud that stays visible each frame and spins and pushes the balloon when
 * it hits while health remains.
 */
using Assets.Scripts.Baloon;
using UnityEngine;

namespace Assets.Scripts.Baloon
{
    public class Tornado : EnemyCloud
    {
        protected virtual void LateUpdate()
        {
            MakeVisible();
        }

        //Столкновение с врагом
        public override void OnTriggerEnter(Collider other)
        {
            if (!other.CompareTag("Baloon") || AirBaloonController.instance.Helth <= 0)
                return;

            AudioManager.instance.Play("Tornado hit");
            AirBaloonController.instance.RotateBaloon();
            // The push vector is set from PushDirection before it is passed with PushTime and
            // DamageToHelth to the controller.
            ChangePushVector(PushDirection);
            AirBaloonController.instance.BaloonAfterLand();
            AirBaloonController.instance.ChangesAfterCollisionWithEnemy(PushTime, DamageToHelth, pushVector);
        }
    }
}
