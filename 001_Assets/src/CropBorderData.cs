/*
 * Holds one DragDirection set in the Inspector, exposed read-only through Border.
 */
using UnityEngine;
using UnityEngine.UI;

public class CropBorderData : MonoBehaviour
{
    [SerializeField]
    private DragDirection border;

    public DragDirection Border { get => border; }
}
