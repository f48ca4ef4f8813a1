/*
 * Serializable shapes for a file-link response: link URL, upload URL, key and two flags, carried
 * in a BaseResponse's data field.
 */
using System;

[Serializable]
public class CreateCustomFileLinkResponse
{
    public string url;
    public string original; //Original filename
    public string uploadUrl;
    public string key;
    public bool overrides = false;
    public bool newName = false;
}

[Serializable]
public class CreateStudentCustomFileLinkResponse : BaseResponse
{
    public CreateCustomFileLinkResponse data;    
}
