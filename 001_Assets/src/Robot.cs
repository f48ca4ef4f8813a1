using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// Class representing the Robot class which inherits from the Class class.
/// </summary>
public class Robot : Class
{
    /// <summary>
    /// The controller that communicates with the robot.
    /// </summary>
    [SerializeField] protected ArtecController _artecController;

    /// <summary>
    /// Code localization string get method.
    /// </summary>
    public override string LabelId { get { return CODE_BASE_ID + id; } }

    private void Update()
    {
    }

    /// <summary>
    /// Executes playing with robot action
    /// </summary>
    /// <param name="setup">  playing with robot  setup command </param>
    /// <param name="loop">   playing with robot   loop command </param>
    /// <param name="methods"> methods passed to the controller </param>
    public void RunOnArtec(string setup,  string loop = "",string methods = "")
    {
        // The setup, loop and method strings are passed to the controller as given; loop and
        // methods default to empty.
        _artecController.Run(setup, loop, methods);
    }
}
