using UnityEngine;


namespace Assets.Scripts.Quests
{
    /// <summary>
    /// SayQuest subclass that adds no behaviour of its own.
    /// </summary>
    public class InitialQuest : SayQuest
    {
    }
}
