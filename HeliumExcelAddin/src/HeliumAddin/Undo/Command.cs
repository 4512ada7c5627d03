/*
 * Abstract command bases; undoable commands add Undo and an undo-range existence check.
 */
namespace HeliumAddin.Undo
{
    public abstract class Command
    {
        public abstract void Execute();
    }

    public abstract class UndoableCommand : Command
    {
        public abstract void Undo();
        public abstract bool UndoRangeExists();
    }
}
