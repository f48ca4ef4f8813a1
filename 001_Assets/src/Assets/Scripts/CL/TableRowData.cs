/*
 * One table row: the cell list given to the constructor, stored by reference.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL
{
	public class TableRowData<T> where T : RowElementInputFieldData
	{
		public List<T> Columns { get; }
		public TableRowData(List<T> columns)
		{
			Columns = columns;
		}
	}
}
