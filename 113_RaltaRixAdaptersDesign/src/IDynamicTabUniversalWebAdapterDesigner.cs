namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// The service a universal web adapter's designer offers on its site; the adapter designer hides its Windows tab
    /// while one is there.
    /// </summary>
    public interface IDynamicTabUniversalWebAdapterDesigner
    {
    }
}
