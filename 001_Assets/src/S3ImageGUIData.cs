using System;

/// <summary>
/// Represents data for an S3 image to be displayed in the GUI.
/// </summary>
public class S3ImageGUIData
{
    /// <summary>
    /// Whether the image is a theme image.
    /// </summary>
    private readonly bool isTheme;
    /// <summary>
    /// The ID of the image.
    /// </summary>
    private readonly string imageID;
    /// <summary>
    /// The action to be performed when the image is clicked.
    /// </summary>
    private readonly Action onClick;

    /// <summary>
    /// On a hover tooltip text for deck image
    /// </summary>
    private readonly string imageToolTipText;

    /// <summary>
    /// Gets whether the image is a theme image.
    /// </summary>
    public bool IsTheme { get => isTheme; }
    /// <summary>
    /// Gets the ID of the image.
    /// </summary>
    public string ImageID { get => imageID; }
    /// <summary>
    /// Gets the action to be performed when the image is clicked.
    /// </summary>
    public Action OnClick { get => onClick; }

    /// <summary>
    /// Gets hover text to be shown
    /// </summary>
    public string ImageToolTipText { get => imageToolTipText; }

    /// <summary>
    /// Initializes a new instance of the <see cref="S3ImageGUIData"/> class.
    /// </summary>
    public S3ImageGUIData(bool isTheme, string imageID, Action onClick, string imageToolTipText = null)
    {
        // All fields are readonly, so the data cannot change after construction.
        this.isTheme = isTheme;
        this.imageID = imageID;
        this.onClick = onClick;
        this.imageToolTipText = imageToolTipText;
    }
}
