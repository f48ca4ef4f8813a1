/*
 * Command block that runs the base method's run work, then unfreezes the assigned NPC animations
 * and plays "turn_on"; it saves as an IRAonMethod command with no child methods.
 */
using Newtonsoft.Json;
using UnityEngine;

public class IRAonMethod : Method
{
    [SerializeField] NPCAnimations _animations;

    public override MethodType Type => MethodType.Commands;


    public override void Run(State state, System.Action<string> onStop)
    {
        base.Run(state, onStop);
        _animations.UnFreeze();
        _animations.Play("turn_on");
    }

    public override CodeSaveObject GetSaveObject()
    {
        return new CodeSaveObject
        {
            commandType = "IRAonMethod",
            className = Class.Id,
            methodName = Id,
            methods = null
        };
    }
}
