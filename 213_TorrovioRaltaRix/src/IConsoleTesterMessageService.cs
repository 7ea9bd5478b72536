namespace Torrovio.RaltaRix
{
    /// <summary>
    /// Writes the messages of a console test run.
    /// </summary>
    public interface IConsoleTesterMessageService
    {
        void DisplayMessage(string message);

        void DisplayEmptyLine();

        void DisplayDivider();
    }
}
