/*
 * A connection block whose data ports are looked up by property name and direction. It also offers
 * default in and out data ports for when no property name is given.
 */
namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface IDataBlock : IConnectionBlock
    {
        /// <summary>
        /// Gets an <see cref="IConnectionPort"/> for the specific property on the connection block.
        /// </summary>
        /// <param name="inPort">True if you want the inport else outport.. if the port doesn't match this description or doesn't exist, function returns null</param>
        IConnectionPort GetDataPort(string propertyName, bool inPort);
        /// <summary>
        /// Takes the same property name and direction pair as GetDataPort, but its parameter is
        /// called input rather than inPort.
        /// </summary>
        IConnectionPort GetDataPortAsConnectionPort(string propertyName, bool input);
        IConnectionPort GetDefaultInDataPort();
        IConnectionPort GetDefaultOutDataPort();
    }
}
