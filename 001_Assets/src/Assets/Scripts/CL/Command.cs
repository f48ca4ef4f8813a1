/*
 * Base for undoable editor actions: Execute reports whether anything changed, and
 * ExecuteViaController hands the command to the singleton history controller.
 */
using System.Threading.Tasks;

namespace Assets.Scripts.CL
{
    public abstract class Command
    {
        public abstract Task<bool> Execute();
        public abstract void Undo();
        public abstract Task Redo();

        protected static async Task ExecuteViaController(Command command)
        {
            await CommandController.Instance.Execute(command);
        }
    }
}
