/*
 * An instant block that writes its IntValue into one side of a StringValueProvider, chosen by a
 * serialized flag, then finishes through the InstantMethod run path.
 */
using UnityEngine;

public class AssignMethod : InstantMethod {

    [SerializeField]
    protected StringValueProvider _consumer;
    [SerializeField]private bool right;

    public override void Run(State state, System.Action<string> onStop) {
        if (right) {
            _consumer.RightValue = IntValue;
        } else {
            _consumer.LeftValue = IntValue;
        }

        base.Run(state, onStop);
    }

    /// <summary>
    /// Overrides Method.UpdateState so running this block leaves the shared State unchanged.
    /// </summary>
    protected override void UpdateState(State state) {
        // Нет состояний
    }
    public override CodeSaveObject GetSaveObject()
    {
        return new CodeSaveObject
        {
            commandType = "AssignMethod",
            className = Class.Id,
            methodName = this.Id,
            methods = null
        };
    }
}
