/*
 * Serializable record of one code line; methods holds nested arrays of such records.
 */
using System;

[Serializable]
public class CodeSaveObject
{
    public string commandType;
    public string className;
    public string methodName;
    public CodeSaveObject[][] methods;
}
