/*
 * Lets a caller set the default value of one fitting, chosen by name.
 */
namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface IConnectionFittings
    {
        void SetFittingsDefaultValue(string name, object value);
    }
}
