namespace RaltaRix.OCR
{
    /// <summary>
    /// The kind of optical mark (checkmark) to recognize; the engine's checkmark types, in their order
    /// (the design wizard lists the values and takes the selected index).
    /// </summary>
    public enum AbbyyOpticalMarkType
    {
        Square = FREngine.CheckmarkTypeEnum.CMT_Square,
        Circle = FREngine.CheckmarkTypeEnum.CMT_Circle,
        Empty = FREngine.CheckmarkTypeEnum.CMT_Empty
    }
}
