/*
 * Shows one block in a display window or in another manager's placing area, as a singleton reached
 * through Instance. A block already on the field has its parent, local position and active state
 * saved, is reparented into the display, and CloseBlockWindow puts it back. Full-screen expansion
 * also saves the RectTransform and restores it on close. Graph and table sensor previews are
 * instead built fresh as virtual blocks and destroyed on close. The showingBlock tuple tells
 * CloseBlockWindow what to undo, so a second show before closing overwrites the saved state of the
 * first.
 */
using UnityEngine;
using Assets.Scripts.CL.UI;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
	public class BlockDisplay : MonoBehaviour
	{
		public static BlockDisplay Instance { get; private set; }


		public enum BlockDisplayType
        {
			Link,
			
			TableFormula,

			FromCustomTableToGraph,

			FullScreenExpand,

			Virtual

		}


		[SerializeField]
		private GameObject showBlockWindow;

		[SerializeField]
		private Transform showBlockTransform;


		[SerializeField]
		private GraphSensorFunctionality graphPrefab;

		[SerializeField]
		private SensorTableFunctionality tablePrefab;

		/// <summary>
		/// Graph and table preview sizes in grid cells, converted to pixels by the current cell
		/// field in ShowVirtualBlock.
		/// </summary>
		[SerializeField]
		private Vector2Int graphSize;

		[SerializeField]
		private Vector2Int tableSize;

		/// <summary>
		/// Whether a block is on display, that block, its ID (-1 for virtual previews) and how it
		/// was shown; reset to (false, null, -1, Link) on close.
		/// </summary>
		private (bool, Block, int, BlockDisplayType) showingBlock;


		private (Transform, Vector3, bool) previousRealState;


		/// <summary>
		/// Filled only for FullScreenExpand, before the block is stretched, so that the field
		/// layout can be reapplied on close.
		/// </summary>
		private RectTransformData savedRect;


		private void Awake()
        {
            SingletonHelper.TrySetInstance(Instance, this, instance => Instance = instance);
        }


		public void CloseBlockWindow()
        {
			// Field blocks go back to their saved parent, position and active state; virtual
			// previews exist only for the display and are destroyed instead.
			if (showingBlock.Item1 && showingBlock.Item4 != BlockDisplayType.Virtual)
			{
				showingBlock.Item2.transform.parent = previousRealState.Item1;
				showingBlock.Item2.transform.localPosition = previousRealState.Item2;

				showingBlock.Item2.gameObject.SetActive(previousRealState.Item3);

				// Only FullScreenExpand changed the anchors and offsets, so only that mode needs
				// the saved rect reapplied.
				if (showingBlock.Item4 == BlockDisplayType.FullScreenExpand)
				{
					RecoverRectTransform(showingBlock.Item2);
				}


				showingBlock.Item2.OnReturnedFromBlockDisplay();

				previousRealState = (null, Vector3.zero, false);
			}
			else
			{
				Destroy(showingBlock.Item2.gameObject);
			}


			showingBlock = (false, null, -1, BlockDisplayType.Link);


			showBlockWindow.SetActive(false);
		}


		private void RecoverRectTransform(Block blockToRecover)
		{
			RectTransform rect = blockToRecover.GetRectTransform();


			savedRect.ApplyTo(rect);
		}


		public void ShowBlockByID(int blockID, BlockDisplayType blockDisplayType)
        {
            Debug.Log(string.Format("ShowBlockByLink: {0}", blockID));
			// Looks the ID up in the study on the current cell field; if no block matches, nothing
			// is shown and showingBlock keeps its previous value.
			if (CanvasCL.Instance.CurrentCellField.StudyOnField.TryGetBlockByID(blockID, out Block blockToShow))
			{
				switch (blockDisplayType)
				{
					case BlockDisplayType.Link:

						showBlockWindow.SetActive(true);


						MoveBlockFromFieldToDisplay(blockToShow, showBlockTransform, true, false);
						break;
                    // Formula and table-to-graph modes place the block in the other manager's
                    // transform without opening the display window.
                    case BlockDisplayType.TableFormula:

						MoveBlockFromFieldToDisplay(blockToShow, TableFormulaManager.Instance.GetTablePlacingTransform(), false, false);
						break;

					case BlockDisplayType.FromCustomTableToGraph:

						MoveBlockFromFieldToDisplay(blockToShow, global::CL.Blocks.CustomTable.FromTableToGraph.FromTableToGraphManager.Instance.GetTablePlacingTransform(), false, false);
						break;

					case BlockDisplayType.FullScreenExpand:
						showBlockWindow.SetActive(true);


						// Saved before MoveBlockFromFieldToDisplay stretches the rect, so the
						// values captured are the block's field layout.
						SaveBlockRect(blockToShow);


						MoveBlockFromFieldToDisplay(blockToShow, showBlockTransform, true, true);
						break;
				}


				showingBlock = (true, blockToShow, blockID, blockDisplayType);
			}
		}


		private void SaveBlockRect(Block blockToSave)
        {
			savedRect = RectTransformData.Save(blockToSave.GetRectTransform());
        }


		private void ExpandBlockSize(Block blockToExpand)
        {
			RectTransform rect = blockToExpand.GetRectTransform();


			StretchRectTransform(rect, 0);
		}


		/// <summary>
		/// Anchors span the whole parent and the offsets inset each edge by margin; a margin of 0
		/// fills the parent exactly, and a margin of 10 leaves 10 units on every side.
		/// </summary>
		private void StretchRectTransform(RectTransform rectTransform, float margin)
        {
			rectTransform.anchorMin = new Vector2(0, 0);
			rectTransform.anchorMax = new Vector2(1, 1);

			rectTransform.pivot = new Vector2(0.5f, 0.5f);

			rectTransform.anchoredPosition = Vector2.zero;

			rectTransform.offsetMin = new Vector2(margin, margin);

			rectTransform.offsetMax = new Vector2(-margin, -margin);
		}



		private void MoveBlockFromFieldToDisplay(Block block, Transform parent, bool centerByRect, bool expandToFullScreen)
        {
			// State has to be captured before reparenting, or closing would restore the display
			// parent instead of the field one.
			SavePreviousState(block);

			block.SetSizeFromLocation();
			block.gameObject.transform.parent = parent;


			// Offsets the local position by half the rect, so a 400 by 300 block is placed at
			// (-200, 150) relative to the display transform.
			if (centerByRect)
			{
				float width = block.WidgetRect.rect.width;
				float height = block.WidgetRect.rect.height;
				block.gameObject.transform.localPosition = new Vector3(width * -0.5f, height * 0.5f, 0);
			}
			else
			{
				block.WidgetRect.anchoredPosition = Vector3.zero;
			}

			if (expandToFullScreen)
			{
				ExpandBlockSize(block);
			}

			block.gameObject.SetActive(true);

			block.OnMovedToOrFromBlockDisplay();
		}

		private void SavePreviousState(Block block)
		{
			Transform parent = block.gameObject.transform.parent;
			Vector3 localPosition = block.gameObject.transform.localPosition;
			bool activeSelf = block.gameObject.activeSelf;
			previousRealState = (parent, localPosition, activeSelf);
		}

		/// <summary>
		/// Creates a virtual preview for the type and attaches a live sensor feed; unsupported
		/// types stop after ShowSensorBlock logs its error.
		/// </summary>
		public void ShowSensorBlockLive(string type, SensorDataForWidget sensorData)
        {
            (bool, WidgetComponents) isItemCreated = ShowSensorBlock(type);


			if (!isItemCreated.Item1)
            {
				return;
            }


			isItemCreated.Item2.ActivateBlockForBlockDisplay();


			isItemCreated.Item2.TryAttachLiveSensor(sensorData);
		}

		public void ShowSensorBlockLoaded(string type, LoadedMeasurementInfoData measurementData)
        {
			(bool, WidgetComponents) isItemCreated = ShowSensorBlock(type);


			if (!isItemCreated.Item1)
			{
				return;
			}


			isItemCreated.Item2.ActivateBlockForBlockDisplay();


			isItemCreated.Item2.AttachLoadedMeasurement(measurementData);
		}


		public void ShowSensorBlockFromPairsHolders(string type, System.Collections.Generic.List<WidgetValuesHolderFromPairs> sliceHolders, int timeWindow)
		{
			(bool, WidgetComponents) isItemCreated = ShowSensorBlock(type);


			if (!isItemCreated.Item1)
			{
				return;
			}


			isItemCreated.Item2.ActivateBlockForBlockDisplay();


			isItemCreated.Item2.AttachPairsHolders(sliceHolders, timeWindow);
		}


		/// <summary>
		/// Only graph and table types have preview sizes; any other type logs an error and returns
		/// (false, null) without opening the window.
		/// </summary>
		private (bool, WidgetComponents) ShowSensorBlock(string type)
        {
			if (type != BlockData.TYPE_GRAPH && type != BlockData.TYPE_TABLE)
			{
				Debug.LogError("Can't show block of type: " + type);
				return (false, null);
			}
			

			WidgetComponents widget = ShowVirtualBlock(-1, type);


			return (true, widget);
        }


		/// <summary>
		/// Builds a new widget under the display transform and records it as Virtual so that
		/// closing destroys it. It is then sized from graphSize or tableSize, converted from cells
		/// to pixels with BlockSizeOnly.
		/// </summary>
		private WidgetComponents ShowVirtualBlock(int blockID, string type)
        {
			showBlockWindow.SetActive(true);


			WidgetComponents widget = StudyRebuilder.Instance.CreateBlock(type, showBlockTransform);
			Block blockToShow = widget.GetBlock();


			showingBlock = (true, blockToShow, blockID, BlockDisplayType.Virtual);
			blockToShow.WidgetRect.pivot = new Vector2(0.5f, 0.5f);
			blockToShow.WidgetRect.position = new Vector2(0, 0);

			blockToShow.PrepareToShowAsCopyOfBlock();


			blockToShow.ConfigureAsBlockTooltip();


			Vector2Int blockSize = Vector2Int.one;
			if (type == BlockData.TYPE_GRAPH)
            {
				blockSize = graphSize;
            }
			else if (type == BlockData.TYPE_TABLE)
            {
				blockSize = tableSize;
            }

			Vector2 pixelsSize = CanvasCL.Instance.CurrentCellField.CellsToPixels(blockSize, CellField.ToPixelConversionType.BlockSizeOnly);
			blockToShow.SetSizeFromConvertedValue(pixelsSize);


			return widget;
		}
	}
}
