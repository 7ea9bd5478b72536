/*
 * Values take implicit numbers from zero in declared order, so AbsoluteBottom is the default and
 * reordering changes any stored numbers.
 */
namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>
    /// Act as a helper flagging mechanism to specify the alignment of an image within the html doc. 
    /// </summary>
    public enum ImageAlignment
    {
        AbsoluteBottom,

        AbsoluteMiddle,

        Baseline,

        Bottom,

        Left,

        Middle,

        Right,

        TextTop,

        Top,
    }
}
