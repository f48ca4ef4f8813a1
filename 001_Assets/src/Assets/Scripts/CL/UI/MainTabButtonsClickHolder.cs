/*
 * Tab click holder bound to the main window's tab types.
 */
namespace Assets.Scripts.CL.UI
{
    public class MainTabButtonsClickHolder : TabButtonsClickHolder<MainTabButtonsType>
    {
    }
}
