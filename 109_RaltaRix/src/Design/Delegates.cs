/*
 * Handler signatures for proxy-instance and resource change events, each passing the sender and a
 * typed argument object.
 */
namespace RaltaRix.Design
{
    public delegate void ProxyInstanceChangedEventHandler(object sender, ProxyInstanceChangedEventArgs args);
    public delegate void ResourceChangedEventHandler(object sender, ResourceChangedEventArgs e);
}
