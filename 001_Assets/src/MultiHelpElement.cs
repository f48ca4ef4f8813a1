/*
 * A help element made of child elements. Prepare subscribes ChildStoped to each child's OnStop, so
 * subclasses decide what happens when a child finishes. Stop halts playing children without firing
 * ChildStoped, then stops itself. NextElementIndex gives the sequence order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public abstract class MultiHelpElement : HelpElement {
    public List<HelpElement> elemets;
    protected int stopedChildCount;

    protected abstract void ChildStoped(HelpElement element);

    public override void Reset() {
        foreach (var element in elemets) {
            element.enabled = true;
            // The count is reset inside the loop, so it is cleared only when the list has at least
            // one child.
            stopedChildCount = 0;
            element.Reset();
        }
    }

    public bool areChildrenStoped() {
        foreach (var element in elemets) {
            if (element.isPlaying) {
               return false;
            }
        }
        return true;
    }

    protected override void Prepare() {
        foreach (var element in elemets) {
            element.OnStop += ChildStoped;
        }
    }

    public override void Stop()
    {
        foreach (var element in elemets)
        {
            if (element.isPlaying)
            {
                // The handler is detached so that this forced stop is not treated as a child
                // finishing.
                element.OnStop -= ChildStoped; 
                element.Stop();
                element.OnStop += ChildStoped;
            }
        }
        base.Stop();
    }
    
    public int NextElementIndex(HelpElement element) {
        // With 3 children, the last (index 2) gives 3, which returns -1. An element not in the
        // list gives IndexOf -1, which returns 0.
        var index = elemets.IndexOf(element);
        index++;
        if (index >= elemets.Count) {
            return -1;
        }
        return index;
    }
}
