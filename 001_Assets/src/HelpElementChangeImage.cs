/*
 * Swaps in newSprite after timeForChange seconds, then stops at playTime, or at once if the swap
 * came no earlier. Reset restores the sprite recorded on Prepare or Perform, and pausing cancels
 * the pending calls.
 */
using UnityEngine;

public class HelpElementChangeImage : HelpElementImage
{
    public Sprite newSprite;

    private Sprite initialSprite;

    public float timeForChange;

    protected override void Perform()
    {
        initialSprite = image.sprite;

        Invoke("ChangeSprite",timeForChange);

     
    }

    void ChangeSprite()
    {
        image.sprite = newSprite;
        if (timeForChange >= playTime)
        {
            Stop();
        }
        else
        {
            // With playTime 3 and timeForChange 1, Stop runs 2 s after the swap.
            Invoke("Stop", playTime - timeForChange);
        }
    }

    public override void Reset()
    {
        base.Reset();
        image.sprite = initialSprite;
    }

    protected override void PausePerform()
    {
        CancelInvoke();
    }

    protected override void Prepare()
    {
        base.Prepare();
        initialSprite = image.sprite;
    }

    private void Update()
    {
  
    }
}
