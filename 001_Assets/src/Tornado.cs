/*
 * A cloud enemy that keeps itself visible each frame. When the balloon enters it with health left,
 * it spins the balloon and pushes it away.
 */
using UnityEngine;

public class Tornado : EnemyCloud
{
    protected virtual void LateUpdate()
    {
        MakeVisible();
    }

    public override void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Baloon") || AirBaloonController.instance.Helth <= 0) return;
         else
          {
            AudioManager.instance.Play("Tornado hit");
            AirBaloonController.instance.RotateBaloon();
            // The push vector is updated before it is passed on together with the push time and
            // damage.
            ChangePushVector(this.PushDirection);
            AirBaloonController.instance.BaloonAfterLand();
            AirBaloonController.instance.ChangesAfterCollisionWithEnemy(PushTime, DamageToHelth, pushVector);
           }


    }
}
