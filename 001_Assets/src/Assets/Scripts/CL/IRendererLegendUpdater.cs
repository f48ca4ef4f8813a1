/*
 * Keeps a legend in step with renderers keyed by string ID: add one with a color and name, recolor
 * it, or remove it.
 */
using UnityEngine;

namespace Assets.Scripts.CL
{
    public interface IRendererLegendUpdater
    {
        void UpdateColorOfRenderer(Color color, string id);
        void AddNewRendererLegend(Color color, string id, string name);
        void RemoveRendererLegend(string id);
    }
}
