using System.ComponentModel.Design;

namespace RaltaRix.Design
{
    /// <summary>
    /// Designer of a component sited in a designer it is not the root of.
    /// </summary>
    public class RaltaRixDesigner : ComponentDesigner
    {
    }
}
