/*
 * Binds TextBlock to TextEditorView through the generic Binder class.
 */
namespace Assets.Scripts.CL.UI
{
    public class TextEditorBinder : Binder<TextBlock, TextEditorView> { }
}
