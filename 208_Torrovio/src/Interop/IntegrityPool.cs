namespace Torrovio.Interop
{
    /// <summary>
    /// The pool a shared memory table or page belongs to: shared memory is kept apart by the integrity level of the
    /// processes that share it.
    /// </summary>
    public enum IntegrityPool
    {
        Low,
        Medium,
        High
    }
}
