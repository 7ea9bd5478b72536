namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// The control that shows the test explorer (the key its view is resolved by).
    /// </summary>
    public interface ITestExplorerControl
    {
    }
}
