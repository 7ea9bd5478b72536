/*
 * Declares access to an undo engine, its enabled and in-progress state, and undo and redo actions.
 */
namespace Torrovio.RaltaRix.Services
{
    public interface IUndoEngineService
	{
		object UndoEngine { get; }

		bool Enabled { get; set; }

		bool UndoInProgress { get; }

		bool CanUndo { get; }

		bool CanRedo { get; }

		void Undo();

		void Redo();
	}
}
