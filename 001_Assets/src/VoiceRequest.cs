/*
 * Request bodies for creating a voiceover from text, with a female flag and tag pairs; the student
 * variant adds a student id.
 */
using System.Collections.Generic;

[System.Serializable]
public class CreateVoiceRequest : VoiceoverListRequest
{
    public string text;
    public bool female;
    public List<Pair> tags = new List<Pair>();
}

[System.Serializable]
public class CreateStudentVoiceRequest : CreateVoiceRequest
{
    public long student;
}
