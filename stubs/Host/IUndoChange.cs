// Stand-in for the host program's undo API: one change that can be undone and redone.
namespace RobotStudio.API.Core
{
    public interface IUndoChange
    {
        void Undo();
        void Redo();
        void OnCloseDeltaState();
        void OnReopenDeltaState();
    }
}
