/*
 * Sets the tint of the assigned axis image to the given color.
 */
using UnityEngine;
using UnityEngine.UI;

public class GraphAxis : MonoBehaviour
{
    [SerializeField] private Image axisImage = default;
    
    public void SetAxisColor(Color color)
    {
        axisImage.color = color;
    }
}
