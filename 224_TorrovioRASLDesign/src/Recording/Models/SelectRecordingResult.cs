/*
 * A success flag plus the chosen recording's data as a string.
 */
namespace Torrovio.RASL.Design.Recording.Models;

public class SelectRecordingResult
{
    public bool Success { get; set; }
    public string RecordingModelData { get; set; }
}
