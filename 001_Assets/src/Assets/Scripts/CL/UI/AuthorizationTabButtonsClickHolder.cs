/*
 * Makes the generic tab click holder concrete for AuthorizationTabButtonsType, with no members of
 * its own.
 */
using CL.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
	public class AuthorizationTabButtonsClickHolder : TabButtonsClickHolder<AuthorizationTabButtonsType>
	{
	}
}
