/*
 * Binder pairing CustomTableBlock with CustomTableBlockView, adding no members.
 */
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;

namespace Assets.Scripts.CL
{
    public class CustomTableBinder : Binder<CustomTableBlock, CustomTableBlockView>
    {
    }
}
