using UnityEngine;

/// <summary>
/// Class representing the SerialArduinoDevice, a class for a device connected over a serial link.
/// </summary>
public class SerialArduinoDevice : Class
{
    /// <summary>
    /// The arduino serial controller that establishes and maintains communication with the Arduino device.
    /// </summary>
    [SerializeField] private ArduinoSerialController _controller;
    /// <summary>
    /// The sprite that will be used when the Arduino device is unavailable.
    /// </summary>
    [SerializeField] protected Sprite unAvailableSprite;
    /// <summary>
    /// The label text that will be used when the Arduino device is unavailable.
    /// </summary>
    [SerializeField] protected string unAvailabelLabel;

    /// <summary>
    /// A boolean indicating if the Arduino device is available or not.
    /// </summary>
    protected bool _isAvailable;

    /// <summary>
    /// Singleton instance of the SerialArduinoDevice class.
    /// </summary>
    public static SerialArduinoDevice Instance { get; protected set; }

    /// <summary>
    /// The base ID for code localization.
    /// </summary>
    public override string LabelId => CODE_BASE_ID + id;
    /// <summary>
    /// The ID for the label text when the Arduino device is unavailable.
    /// </summary>
    public string UnAvailableLabelId => unAvailabelLabel;

    /// <summary>
    /// Sends a command to the Arduino device and waits for a response.
    /// </summary>
    /// <param name="command">The command to send to the Arduino device.</param>
    /// <param name="onReceive">A function to be called when the response is received from the Arduino device.</param>
    public void Run(string command, System.Action<string> onReceive)
    {
        _controller.Send(command, onReceive);
    }
    /// <summary>
    /// Removes the response listener for the Arduino device.
    /// </summary>
    public void RemoveResponseListener()
    {
        _controller.RemoveResponseListener();
    }

    /// <summary>
    /// Sets up the device connection listeners and sets the initial device state.
    /// </summary>
    protected void Start()
    {
        // Listeners are added in Start and removed in OnDisable, so re-enabling the object without
        // running Start again leaves them unsubscribed.
        _controller.OnDeviceConnected += DeviceConnected;
        _controller.OnDeviceDisconnected += DeviceDisConnected;
        // The starting state is read from the controller, since a connect event that came before
        // Start has been missed.
        _isAvailable = _controller.IsReady;
    }
    /// <summary>
    /// Removes the device connection listeners when the object is disabled.
    /// </summary>
    protected void OnDisable()
    {
        _controller.OnDeviceConnected -= DeviceConnected;
        _controller.OnDeviceDisconnected -= DeviceDisConnected;
    }

    /// <summary>
    /// Updates the device state and notifies any subscribers of a change in the device state.
    /// </summary>
    protected void DeviceConnected()
    {
        _isAvailable = true;
        // Subscribers redraw the sprite and label, which depend on _isAvailable.
        OnChange?.Invoke();
    }
    /// <summary>
    /// Updates the device state and notifies any subscribers of a change in the device state.
    /// </summary>
    protected void DeviceDisConnected()
    {
        _isAvailable = false;
        OnChange?.Invoke();
    }
    /// <summary>
    /// Gets the current sprite to be displayed based on the device state.
    /// </summary>
    /// <returns>The current sprite to be displayed.</returns>
    public override Sprite GetCurrentSprite()
    {
        if (!_isAvailable) return unAvailableSprite;
        return sprite;
    }

    /// <summary>
    /// Gets the current label text to be displayed based on the device state.
    /// </summary>
    /// <returns>The current label text to be displayed.</returns>
    protected override string GetCurrentLabel()
    {
        // The label id set in the inspector is returned as it stands, with no localization prefix.
        if (!_isAvailable) return UnAvailableLabelId;
        return LabelId;
    }

    /// <summary>
    /// A boolean indicating if the device is available or not.
    /// </summary>
    public override bool IsAvailable => _isAvailable;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// method to stop robot from outside
    /// </summary>
    public void Stop()
    {
        // The stop command is sent twice in a row.
        _controller.Send("s");
        _controller.Send("s");
    }

}
