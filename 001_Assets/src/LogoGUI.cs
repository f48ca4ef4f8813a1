/*
 * Unity component that lets callers toggle the logo, set its alpha, and obtain its fade-in.
 * LaunchAppearance only returns the iterator, so the caller must run it, for example with
 * StartCoroutine.
 */
using System.Collections;
using UnityEngine;


public class LogoGUI : MonoBehaviour
{
    [SerializeField] private SpriteRenderer render;

    private AppearanceEffect appearanceEffect = new AppearanceEffect();

    public void Active( bool active ) => gameObject.SetActive( active );
    public IEnumerator LaunchAppearance( float timeAnimation ) => appearanceEffect.Launch( render, timeAnimation );
    /// <summary>
    /// Keeps the current RGB and replaces only alpha.
    /// </summary>
    public void SetAlpha( float alpha ) => render.color = new Color( render.color.r, render.color.g, render.color.b, alpha );
}
