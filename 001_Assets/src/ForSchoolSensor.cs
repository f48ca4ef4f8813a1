/*
 * Splits ID responses on commas and has the Android Java object create the school reader, passing
 * the app identifier.
 */
using System;
using UnityEngine;

public class ForSchoolSensor : ISensorAssignment
{
    public string[] IDRespondParse(string answer)
    {
        return answer.Split(',');
    }
    public void AndroidCreateReader(AndroidJavaObject javaObject, AndroidJavaObject context)
    {
        javaObject.Call("CreateSchoolReader", context, Application.identifier);
    }
}
