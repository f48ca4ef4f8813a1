/// <summary>
/// Binds Block data to WidgetView instances.
/// </summary>
public class WidgetBinder : Binder<Block, WidgetView>
{
}
