/*
 * Serializable payloads describing a sound file by name, language and tag pairs, with a student
 * variant that adds a numeric student id.
 */
using System.Collections.Generic;

[System.Serializable]
public class PutSoundsContainer
{
    public string filename;
    public string language;
    public List<Pair> tags = new List<Pair>();
    
    public PutSoundsContainer()
    {
        
    }
}

[System.Serializable]
public class PutStudentSoundsContainer : PutSoundsContainer
{
    public long student;
    
    public PutStudentSoundsContainer()
    {
    }
}
