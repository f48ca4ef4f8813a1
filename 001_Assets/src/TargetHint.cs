/*
 * Blinking hint that, when shown, registers its target with the compass under the target's current
 * x instead of blinking; the compass then calls Switch to start or stop the blink.
 */
using UnityEngine;

public class TargetHint : Blink, IMovable
{
	[SerializeField] protected GameObject target = default;
	[SerializeField] protected Renderer _renderer = default;

	private float registeredX = float.NaN;

	public override void Show()
	{
		TargetCompas.Instance.AddTarget(new TargetCompas.Target
		{
			GameObject = target, Renderer = _renderer, Switch = this
		});

		registeredX = target.transform.position.x;
	}

	public override void Hide()
	{
		TargetCompas.Instance.RemoveTarget(registeredX);
		base.Hide();
	}

	public void AfterMove()
	{
		if (float.IsNaN(registeredX))
		{
			return;
		}

		Hide();
	}

	public override void Switch(bool on)
	{
        if (on)
        {
	        // The compass calls Switch(true) every frame while the target is visible, so an
	        // already shown hint is left as it is.
	        if (isShown)
	        {
		        return;
	        }
			base.Show();
        }
        else
		{
            base.Hide();
        }
	}

	// Update is called once per frame
	void Update()
	{
    }
}
