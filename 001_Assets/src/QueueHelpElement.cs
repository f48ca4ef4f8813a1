/// <summary>
/// Plays its children one after another: it starts the first, each child's stop starts the next,
/// and it stops itself after the last.
/// </summary>
public class QueueHelpElement : MultiHelpElement {
    protected override void Perform() {
        elemets[0].Play();
    }

    protected override void ChildStoped(HelpElement element) {
        stopedChildCount++;
        var nextElemtnIndex = NextElementIndex(element);
        if (nextElemtnIndex == -1) {
            Stop();
        } else {
            elemets[nextElemtnIndex].Play();
        }
    }

    private void Update() {
    }
}
