/*
 * Stretches this sprite in Awake to fill the main orthographic camera's view. Height is twice
 * orthographicSize, and width is that height times the screen's aspect ratio.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackgroundScaler : MonoBehaviour
{
    private void Awake()
    {
        var sprite = GetComponent<SpriteRenderer>();
        var worldScreenHeight = Camera.main.orthographicSize * 2;
        var xScale = worldScreenHeight / Screen.height * Screen.width / sprite.sprite.bounds.size.x;
        var yScale = worldScreenHeight / sprite.sprite.bounds.size.y;
        transform.localScale = new Vector3(xScale, yScale, 1);
    }
}
