/*
 * Does nothing for playTime seconds and then stops.
 */
using UnityEngine;

public class HelpElementPause : HelpElement
{
    protected override void Prepare()
    {
  
    }

    protected override void Perform()
    {
        Invoke("Stop",playTime);
    }

    void Update()
    {
    }
}
