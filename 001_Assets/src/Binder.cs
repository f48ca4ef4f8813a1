/*
 * Links an id and sprite to a CodeElement owner and its DataBinded view. While the owner is
 * unavailable, reading OnSelect returns the owner's UnavailableAction in place of the stored
 * callback. Change takes the owner's current sprite and resets the view, and Break passes breaking
 * on to both when they are IBreakable.
 */
using System;
using UnityEngine;

public class Binder : IBreakable
{
    public string id;
    public Sprite sprite;
    public Action<Binder> _onSelect;
    public Action<Binder> OnSelect
    {
        get
        {
            if (!IsOwnerAvailable)
            {
                return owner.UnavailableAction;
            }
            return _onSelect;
        }
        set
        {
            _onSelect = value;
        }
    }
    public CodeElement owner;
    public DataBinded view;

    public bool IsOwnerAvailable { get => owner.IsAvailable; }

    public virtual void Change()
    {
        sprite = owner.GetCurrentSprite();
        view.ResetData();
    }

    public void Break()
    {
        (owner as IBreakable)?.Break();
        (view as IBreakable)?.Break();
    }
}
