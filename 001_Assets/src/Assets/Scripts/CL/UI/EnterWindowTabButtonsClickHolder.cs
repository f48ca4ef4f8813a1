/*
 * Tab click holder bound to the enter window's tab types.
 */
namespace Assets.Scripts.CL.UI
{
    public class EnterWindowTabButtonsClickHolder : TabButtonsClickHolder<EnterWindowTabButtonsType>
    {
    }
}
