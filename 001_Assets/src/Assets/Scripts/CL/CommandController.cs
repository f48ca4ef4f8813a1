/*
 * Keeps the edit-mode undo/redo history as a list plus a pointer to the last applied command.
 * Commands enter only through Execute, which records a command when it reports a change and first
 * drops any redo branch. Ctrl+Z and Ctrl+Y in Update move the pointer back and forth. Clearing the
 * canvas empties the history.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class CommandController : MonoBehaviour
    {
        public static CommandController Instance;

        private List<Command> history = new List<Command>();
        /// <summary>
        /// -1 means there is nothing to undo; otherwise history[index] is the latest applied
        /// command.
        /// </summary>
        private int previousCommandIndex = -1;

        private void Awake()
        {
            SingletonHelper.TrySetInstance(Instance, this, newInstance => Instance = newInstance);
        }

        private void Start()
        {
            // Resetting on canvas clear keeps undo and redo from replaying commands against blocks
            // that were cleared.
            CanvasCL.Instance.OnCanvasCleared += ClearHistory;
        }

        private void ClearHistory()
        {
            history.Clear();
            previousCommandIndex = -1;
        }

        private void Update()
        {
            // Shortcuts work only in edit mode and are ignored until a mode is set.
            if (CanvasCL.Mode == null || !CanvasCL.Mode.Resolve(ModeCheck.IsEdit))
                return;

            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Z))
            {
                TryUndo();
            }
            else if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Y))
            {
                // Redo is started without awaiting because Update cannot await.
                _ = TryRedo();
            }
        }
        private void TryUndo()
        {
            if (previousCommandIndex >= 0)
            {
                history[previousCommandIndex].Undo();
                previousCommandIndex--;
            }
        }

        private async Task TryRedo()
        {
            if (history.Count > 0 && previousCommandIndex < history.Count - 1)
            {
                // The pointer moves before the await, so it already points at the command being
                // redone.
                previousCommandIndex++;
                await history[previousCommandIndex].Redo();
            }
        }

        public async Task Execute(Command command)
        {
            bool isAnyChangesDone = await command.Execute();
            if (isAnyChangesDone)
            {
                TryRemoveHistoryBranch();
                AddCommandToHistory(command);
            }
        }

        private void TryRemoveHistoryBranch()
        {
            // Example: with 5 commands and the pointer at 2 after two undos, 5-1-2 = 2, so entries
            // 3 and 4 are removed and the new command follows entry 2.
            int indexToDelete = history.Count - 1 - previousCommandIndex;
            if (indexToDelete > 0)
            {
                history.RemoveRange(previousCommandIndex + 1, indexToDelete);
            }
        }
        private void AddCommandToHistory(Command command)
        {
            history.Add(command);
            previousCommandIndex++;
        }
    }
}
