namespace Torrovio.Shared
{
    /// <summary>
    /// A container made from another one: what it does not hold itself it takes from the container it was made from.
    /// </summary>
    public interface IDIScopedContainer : IDIContainer
    {
    }
}
