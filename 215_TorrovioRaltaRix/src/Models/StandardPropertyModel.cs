/*
 * Names a property and flags whether it is user defined.
 */
namespace Torrovio.RaltaRix.Models;

public class StandardPropertyModel
{
    public string Name { get; set; }

    public bool IsUserDefined { get; set; }
}
