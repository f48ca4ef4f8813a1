/// <summary>
/// A robot command block that first runs the common start-of-run steps and then sends a fixed
/// forward-movement command string through the owning Robot's RunOnArtec.
/// </summary>
public class ArtecMethodForward : Method
{
    public override void Run(State state, System.Action<string> onStop)
    {
        base.Run(state, onStop);

        (Class as Robot).RunOnArtec("board.Move(FORWARD, DCMPWR(10), 1000, COAST);", "", "");
    }

    public override CodeSaveObject GetSaveObject()
    {
        return new CodeSaveObject
        {
            commandType = "ArtecMethodForward",
            className = Class.Id,
            methodName = this.Id,
            methods = null
        };
    }
}
