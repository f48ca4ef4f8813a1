using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A GUI object shared by scenes of several kinds (Simple, Baloon, SchoolNorlalin): it is shown
/// only while the current kind is one of its modes.
/// </summary>
public class SharedGUIBaloon : MonoBehaviour
{
    [SerializeField]
    private List<Scenes> modes = new List<Scenes>();

    private static readonly List<SharedGUIBaloon> all = new List<SharedGUIBaloon>();

    public static Scenes Mode { get; private set; }

    public static void ChangeMode4All(Scenes mode)
    {
        Mode = mode;
        foreach (var gui in all)
        {
            gui.ChangeMode(mode);
        }
    }

    private void Awake()
    {
        all.Add(this);
        ChangeMode(Mode);
    }

    private void OnDestroy()
    {
        all.Remove(this);
    }

    private void ChangeMode(Scenes mode)
    {
        gameObject.SetActive(modes.Contains(mode));
    }
}
