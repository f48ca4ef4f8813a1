/*
 * Names the five main tab buttons, from Device to Maquette.
 */
namespace Assets.Scripts.CL.UI
{
    public enum MainTabButtonsType { Device, Tools, Templates, Research, Maquette }
}
