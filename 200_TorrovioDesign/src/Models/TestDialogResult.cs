/*
 * Outcome of a test dialog: success, and whether to start applications.
 */
namespace Torrovio.Design.Models
{
    public class TestDialogResult
    {
        public bool IsSuccess { get; set; }

        public bool StartApplications { get; set; }
    }
}
