/*
 * Command block that runs the base method's run work, then unfreezes the assigned NPC animations
 * and plays "appear"; it saves under the NanoonMethod command type.
 */
using Newtonsoft.Json;
using UnityEngine;

public class NanoonMethod : Method
{
    [SerializeField] NPCAnimations _animations;

    public override MethodType Type => MethodType.Commands;

    void Update()
    {

    }

    public override void Run(State state, System.Action<string> onStop)
    {
        base.Run(state, onStop);
        _animations.UnFreeze();
        _animations.Play("appear");
    }

    public override CodeSaveObject GetSaveObject()
    {
        return new CodeSaveObject
        {
            commandType = "NanoonMethod",
            className = Class.Id,
            methodName = Id,
            methods = null
        };
    }

}
