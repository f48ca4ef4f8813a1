/*
 * Command block that runs the base method's run work, then freezes the assigned NPC animations
 * with the "off" argument; it saves as an IRAoffMethod command with no child methods.
 */
using Newtonsoft.Json;
using UnityEngine;

public class IRAoffMethod : Method
{
    [SerializeField] NPCAnimations _animations;

    public override MethodType Type => MethodType.Commands;

    void Update()
    {

    }

    public override void Run(State state, System.Action<string> onStop)
    {
        base.Run(state, onStop);
        _animations.Freeze("off");
    }

    public override CodeSaveObject GetSaveObject()
    {
        return new CodeSaveObject
        {
            commandType = "IRAoffMethod",
            className = Class.Id,
            methodName = Id,
            methods = null
        };
    }
}
