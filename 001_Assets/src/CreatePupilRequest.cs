/*
 * Request body with a pupil's name plus teacher and school strings, all public fields set by the
 * constructor.
 */
using Newtonsoft.Json;
using System;

[Serializable]
public class CreatePupilRequest
{
    public string name;
    public string teacher;
    public string school;

    public CreatePupilRequest(string name, string teacher, string school)
    {
        this.name = name;
        this.teacher = teacher;
        this.school = school;
    }
}
