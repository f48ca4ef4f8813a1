using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class representing the Terminal GUI window.
/// </summary>
public class Terminal : Window
{
    /// <summary>
    /// The UI image component for the header of the Terminal window.
    /// </summary>
    [SerializeField] private Image headerImage;
    /// <summary>
    /// The UI text component for the header of the Terminal window.
    /// </summary>
    [SerializeField] private Text headerText;
    /// <summary>
    /// The UI text component for the body of the Terminal window.
    /// </summary>
    [SerializeField] private Text bodyText;
    public static Terminal Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Prints a sprite, headertext, and body text to the Terminal window.
    /// </summary>
    /// <param name="sprite">The sprite to print.</param>
    /// <param name="header">The header text to print.</param>
    /// <param name="body">The body text to print.</param>
    public void Print (Sprite sprite, string header, string body)
    {
        headerImage.sprite = sprite;
        headerText.text = header;
        bodyText.text = body;
    }

    /// <summary>
    /// This method clears the terminal by printing an empty sprite and empty strings for the terminal's name and output.
    /// </summary>
    public void Clear()
    {
        // A null sprite clears the header image.
        Print (null, "", "");
    }

    /// <summary>
    /// This function is empty and doesn't do anything.
    /// </summary>
    void Update()
    {

    }
}
