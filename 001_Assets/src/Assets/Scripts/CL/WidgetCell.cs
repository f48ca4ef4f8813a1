/*
 * One grid cell of the field: an occupied flag and the block filling it. GetCopyOf makes a new
 * cell that shares the same Block reference.
 */
namespace Assets.Scripts.CL
{
  public class WidgetCell
  {
    public bool IsFree => !Occupied;
    public bool Occupied;    
    public Block Widget;

    /// <summary>
    /// Widget stays null with this constructor.
    /// </summary>
    public WidgetCell(bool occupied)
    {    
      Occupied = occupied;
    }

    private WidgetCell(bool occupied, Block widget)
    {
      Occupied = occupied;
      Widget = widget;
    }

    public void SetWidget(Block block)
    {
      Occupied = true;
      Widget = block;
    }

    public static WidgetCell GetCopyOf(WidgetCell widgetCell)
    {
      return new WidgetCell(widgetCell.Occupied, widgetCell.Widget);
    }
  }
}
