/*
 * Binds the generic BaseWidgetView to Block, adding no members.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.CL.UI
{
    public class WidgetView : BaseWidgetView<Block>
    {

    }
}
