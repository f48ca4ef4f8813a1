/*
 * Splits ID responses on tab characters and has the Android Java object create the home reader,
 * passing the app identifier.
 */
using System;
using UnityEngine;

public class ForHomeSensor : ISensorAssignment
{
    public string[] IDRespondParse(string answer)
    {
        return answer.Split('\t');
    }

    public void AndroidCreateReader(AndroidJavaObject javaObject, AndroidJavaObject context)
    {
        javaObject.Call("CreateHomeReader", context, Application.identifier);
    }
}
