/*
 * Extension that copies a list of doubles into a new list of floats, one element at a time.
 */
using System.Collections.Generic;
using System.Linq;

public static class DoubleToFloatListConverter
{
	public static List<float> ToFloatList(this List<double> source)
	{
		// Each cast narrows the value, so digits beyond float precision are lost and values
		// outside float's range become infinity.
		return source.Select((double value) => (float)value).ToList();
	}
}
