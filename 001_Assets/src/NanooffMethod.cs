/*
 * Command block that runs the base method's run work, then freezes the assigned NPC animations
 * with the "dis" argument; it saves under the NanooffMethod command type with no child methods.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class NanooffMethod : Method
{
    [SerializeField] NPCAnimations _animations;

    public override MethodType Type => MethodType.Commands;

    void Update()
    {

    }

    public override void Run(State state, System.Action<string> onStop)
    {
        base.Run(state, onStop);

        _animations.Freeze("dis");
    }

    public override CodeSaveObject GetSaveObject()
    {
        return new CodeSaveObject
        {
            commandType = "NanooffMethod",
            className = Class.Id,
            methodName = Id,
            methods = null
        };
    }
}
