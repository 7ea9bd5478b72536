namespace Torrovio.Tlb.Interop.Import
{
    #region Using Directives

    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    #endregion

    /// <summary>
    /// The itlb interop.
    /// </summary>
    [Guid("AC5A87FA-F113-4C84-B9DE-1D30FC37B588")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    internal interface ITlbInterop
    {
        #region Public Methods and Operators

        /// <summary>
        /// The create assembly from tlb.
        /// </summary>
        /// <param name="tlb">
        /// The typelibrary object.
        /// </param>
        /// <param name="file">
        /// The output file parameter.
        /// </param>
        /// <param name="dependencies">
        /// The dependencies.
        /// </param>
        /// <returns>
        /// True if success, false if it failed.
        /// </returns>
        bool CreateAssemblyFromTlb(ITypeLib tlb, out string file, out string[] dependencies);

        #endregion
    }
}
