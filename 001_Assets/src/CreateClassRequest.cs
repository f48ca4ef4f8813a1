/*
 * Request body that holds only the name of a class to create.
 */
using Newtonsoft.Json;
using System;

[Serializable]
public class CreateClassRequest
{
    
    public string name;

    public CreateClassRequest(string name)
    {
        this.name = name;
    }
}
