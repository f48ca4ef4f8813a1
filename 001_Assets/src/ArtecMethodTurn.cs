/*
 * A robot command block that sends a fixed right-turn command string through the owning Robot's
 * RunOnArtec before the common run steps, and saves itself under its own command type.
 */
using UnityEngine;

public class ArtecMethodTurn : Method
{
    public override void Run(State state, System.Action<string> onStop)
    {
        (Class as Robot).RunOnArtec("board.Move(RIGHT, DCMPWR(10), 1000, COAST);", "", "");
        base.Run(state, onStop);
    }
    // Update is called once per frame
    private void Update()
    {
    }

    public override CodeSaveObject GetSaveObject()
    {
        return new CodeSaveObject
        {
            commandType = "ArtecMethodTurn",
            className = Class.Id,
            methodName = this.Id,
            methods = null
        };
    }
}
