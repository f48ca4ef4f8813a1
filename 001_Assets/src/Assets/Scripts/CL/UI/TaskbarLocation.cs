/*
 * Screen edge a taskbar sits on; Bottom is the default value.
 */
namespace Assets.Scripts.CL.UI
{
	public enum TaskbarLocation
	{
		Bottom,
		Top,
		Left,
		Right
	}
}
