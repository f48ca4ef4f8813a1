/*
 * Gives a channel's units, caption and value range, with the range packed into a Vector2.
 */
using UnityEngine;

namespace Assets.Scripts.CL
{
    public interface IChannelInfoGetter
    {
        string GetUnits();
        string GetCaption();
        Vector2 GetValueRange();
    }
}
