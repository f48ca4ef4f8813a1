/*
 * Presets initial to the previous element's moveTo when prepared.
 */
using UnityEngine;

public class HelpElementMoveNext : HelpElementMove
{
    public HelpElementMove previous;

    protected override void Prepare()
    {
        base.Prepare();
        initial = previous.moveTo;
    }
}
