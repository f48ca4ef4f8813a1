/*
 * Names the authorization tab buttons: two ways to activate a licence and one to register it.
 */
namespace Assets.Scripts.CL.UI
{
    public enum AuthorizationTabButtonsType { ActivateLicenceOnline, ActivateLicenceOffline, RegisterLicence }
}
