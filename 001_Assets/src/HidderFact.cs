/*
 * Base for hiders that act on a FactGUI after speech ends.
 */
using UnityEngine;
using UnityEngine.UI;
public abstract class HidderFact : IHidderElementAfterSpeech
{
    protected FactGUI factGUI;
    public HidderFact(FactGUI factGUI)
    {
        this.factGUI = factGUI;
    }

    public abstract void Hide(bool fullListen);
}
