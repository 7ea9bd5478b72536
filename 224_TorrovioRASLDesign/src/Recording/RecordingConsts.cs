/*
 * String constants naming the recording file extension and the recording subfolder.
 */
namespace Torrovio.RASL.Design.Recording {
    public class RecordingConsts
    {
        public const string RECORDING_EXTENSION = ".torrovioTaskModel";
        public const string RECORDING_SUBFOLDER = "Recordings";
    }
}
