/*
 * Holds a list of ids; the constructor keeps the given list reference itself.
 */
using System.Collections.Generic;

public class PutIdsLink
{
    public List<string> ids;

    public PutIdsLink(List<string> ids)
    {
        this.ids = ids;
    }
}
