/*
 * A three-way comparison outcome whose underlying int values match the sign of the comparison.
 */
namespace Torrovio.Controls.Variables{
    public enum CompareResult : int
    {
        Less = -1,
        Equals = 0,
        Greater = 1
    }
}
