namespace RaltaRix.OCR
{
    /// <summary>
    /// The recognized state of an optical mark. The first values are the engine's checkmark states
    /// (a recognized checkmark block is cast to this type); the others are set by the callers.
    /// </summary>
    public enum AbbyyOpticalMarkState
    {
        XOpticalMarkStateNotMarked = FREngine.CheckmarkStateEnum.CS_Empty,
        XOpticalMarkStateMarked = FREngine.CheckmarkStateEnum.CS_Checked,
        XOpticalMarkStateCorrected = FREngine.CheckmarkStateEnum.CS_Corrected,
        /// <summary>The engine did not read the mark.</summary>
        XOpticalMarkStateNotRead,
        /// <summary>The mark could not be recognized: no document, no such mark, or the recognition failed.</summary>
        InvalidOrMissing,
        /// <summary>Not recognized yet.</summary>
        Unrecognized
    }
}
