/*
 * Adds a sign-up dialog variant that, once Awake registers it as the shared instance, also
 * subscribes the facts reload to authorization completion; everything else works as in
 * SignUpWithKeyOnly.
 */
using Authorization;
using UnityEngine;

public class SimulateSignUpKey : SignUpWithKeyOnly
{
    protected override void Awake()
    {
        if (ISignUP.Instance == null || PreloaderContent.outOfAccount)
        {
            ISignUP.Instance = this;
            OnAuthLink();
        }
        else
            Destroy(gameObject);
    }

    public override void Show(bool state, string username = "") => window.SetActive(state);

    private void OnAuthLink()
    {
        Debug.LogError("SimulateSignUpKey: OnAuth");
        AuthorizationController.Instance.AuthorizeCompleted += FactsController.Instance.ReloadFacts;
    }
}
