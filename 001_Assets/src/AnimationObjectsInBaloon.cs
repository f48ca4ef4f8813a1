/*
 * Each fixed step aims the artifact part at a point 55 units left of and 20 units above the
 * balloon camera's current position, so the target follows the camera, then takes the base
 * straight-line step.
 */
using UnityEngine;

public class AnimationObjectsInBaloon : AnimationPartOfArtifact
{
    protected override void FixedUpdate()
    {
        target = new Vector3(BaloonCameraController.instance.CurrentPositionCamera.x - 55, BaloonCameraController.instance.CurrentPositionCamera.y + 20 , BaloonCameraController.instance.CurrentPositionCamera.z);
        base.FixedUpdate();
    }
}
