/*
 * A CodeElement that holds a serialized list of Method objects. It can look up an instance in the
 * scene by Id, select the methods a quest condition allows, take its label from QuestController's
 * NPC name, and run one method with a fresh State.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Class : CodeElement
{
    [SerializeField]
    protected List<Method> methods;
    public List<Method> Methods { get => methods; }

    public static Class findById(string id)
    {
        // Throws if no Class in the scene has this Id; if several match, the first one found is
        // returned.
        return FindObjectsOfType<Class>().Where(c => c.Id == id).ToArray()[0];
    }

    public List<Method> GetMethods(QuestData.Condition condition)
    {
        List<Method> result = new List<Method>();
        condition.CreateRobotVariables();
        // Only the first condition.quantity methods are considered before exclusions: with
        // quantity 3 and methods[1] excluded, the result is methods 0 and 2. A quantity larger
        // than the list throws.
        for (int i = 0; i < condition.quantity; i++)
        {
            if(!condition.isExcluded(methods[i].id))
                result.Add(methods[i]);
        }
        return result;
    }

    public override string LabelId 
    { 
        get 
        {
            return QuestController.Instance.GetNPCName(id);
        } 
    }

    public void RunMethod(int methodIndex, Action<string> onStop)
    {
        methods[methodIndex].Run(new State(), onStop);
    }
}
