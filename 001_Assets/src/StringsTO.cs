/*
 * Serializable wrapper around a string list; Empty returns one whose list is empty, not null.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StringsTO
{
	[SerializeField]
	internal List<string> items;

	public static StringsTO Empty()
	{
		return new StringsTO()
		{
			items = new List<string>()
		};
	}
}
