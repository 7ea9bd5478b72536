namespace Torrovio.Interop
{
    /// <summary>
    /// Loads the IPC layer before servers or clients are made. The pipe transport of <see cref="RpcInterop"/> needs
    /// no native module, so this only passes on the folder the native modules and the product's files lie in.
    /// </summary>
    public static class IpcInterop
    {
        public static void Initialize(string searchPath)
        {
            RpcInterop.Initialize(searchPath);
        }
    }
}
