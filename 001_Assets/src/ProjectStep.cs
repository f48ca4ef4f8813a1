/*
 * One project step: the items it needs, with each item's version as its required count, the result
 * it produces and its energy cost.
 */
using System.Collections.Generic;

[System.Serializable]
public class ProjectStep
{
    public int number;
    public List<MongoDbData> items;
    public string result;
    public int energy;
}
