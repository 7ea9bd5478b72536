/*
 * Turns an object array into one contiguous native block of VARIANTs for COM calls, and releases
 * such a block. ArrayToVariantVector allocates the block with CoTaskMem, and the caller owns it
 * until passing it, with the same count, to FreeVariantVector. That method clears each VARIANT and
 * then frees the block. VariantSize is 16 bytes for 4-byte pointers and 24 otherwise.
 */
using System;
using System.Runtime.InteropServices;
using RaltaRix.AutomationBroker;
using RaltaRix.Interop.External;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Common.Utils;

public static class VariantHelper
{
    // on 64bit platform, variant has 8 byte align and variant is 24 byte size
    private static readonly int VariantSize = (Marshal.SizeOf(typeof(System.IntPtr)) == 4) ? 16 : 24;

    /// <summary>
    /// Each value is marshalled into a scratch VARIANT and copied byte by byte to offset i *
    /// VariantSize; on 64-bit, the third value lands at byte 48. The scratch buffer is freed
    /// without VariantClear, because any string or interface it references now belongs to the copy
    /// in the vector.
    /// </summary>
    public static System.IntPtr ArrayToVariantVector(object[] values)
    {
        var variantVector = Marshal.AllocCoTaskMem(values.Length * VariantSize);
        var variant = Marshal.AllocCoTaskMem(VariantSize);

        try
        {
            for (var i = 0; i < values.Length; ++i)
            {
                Marshal.GetNativeVariantForObject(values[i], variant);
                for (var j = 0; j < VariantSize; ++j)
                {
                    var b = Marshal.ReadByte(variant, j);
                    Marshal.WriteByte(variantVector, i * VariantSize + j, b);
                }
            }
        }
        finally
        {
            Marshal.FreeCoTaskMem(variant);
        }

        return variantVector;
    }

    public static void FreeVariantVector(System.IntPtr variantVector, int variantCount)
    {
        // Each slot is copied back into a scratch VARIANT so that VariantClear can release what it
        // references. The finally block frees both the scratch buffer and the vector, so the
        // vector must not be used afterwards; variantCount must not exceed the number of slots
        // allocated.
        var variant = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(VariantSize);
        try
        {
            for (var i = 0; i < variantCount; ++i)
            {
                for (var j = 0; j < VariantSize; ++j)
                {
                    var b = System.Runtime.InteropServices.Marshal.ReadByte(variantVector, (i * VariantSize) + j);
                    System.Runtime.InteropServices.Marshal.WriteByte(variant, j, b);
                }

                _ = OleAut.VariantClear(new System.Runtime.InteropServices.HandleRef(null, variant));
            }
        }
        finally
        {
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(variant);
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(variantVector);
        }
    }
}
