/*
 * Declares the handler contract for clicked blocks, along with the click modes and block kinds
 * used with it.
 */
using UnityEngine;

namespace Assets.Scripts.CL
{
	public interface IBlockClickHandler
	{
		void OnBlockClicked (BlockRepresenter clikedBlock, bool reinvokeClick);
		void UnsetBlock (bool recoveryHandlerObj);
	}

	public enum BlockClickMode 
	{
		Activation, 
		Linker,
		TableCellsGathering
	}

	public enum BlockType
	{
		Graph,
		SensorTable,
		SensorCard
	}
}
