/*
 * Produces a copy of a PDF with its text-showing operators rewritten. The bytes pass through the
 * native qpdf library, and the result is then post-processed as text. A loader service must be
 * supplied through Initialize before any conversion, and GetTextlessPdf checks it on every call.
 * It then drives one qpdf context through read, configure, write and buffer retrieval in that
 * fixed order. The input bytes stay pinned for the whole life of the context, and a finally block
 * releases both the context and the pin even when a step fails.
 */
namespace RaltaRix.OCR
{
    using Torrovio.RaltaRix.Services;
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// The class for converting a PDF document from one form to another
    /// </summary>
    public class QpdfHelper
    {
        //Interface to third party DLL
        private const string QPDF_DLL = "qpdf30.dll";
        /// <summary>
        /// Shared by every call in the process; it stays null until Initialize runs, and
        /// GetTextlessPdf throws while it is null.
        /// </summary>
        private static IQpdfLoaderService mQpdfLoaderService;

        #region Unmanaged Code

        /// <summary>
        /// Initialize qpdf.  Before you can do anything, you must establish
        /// a context using this call.  See README.libqpdf for additional details.
        /// </summary>
        /// <returns>handle for qpdf</returns>
        [DllImport(QPDF_DLL, EntryPoint = "qpdf_init", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr qpdf_init();

        /// <summary>
        /// Free all memory associated with the qpdf context and
        /// sets the pointer to null.
        /// </summary>
        /// <param name="qpdfData">handle for qpdf</param>
        [DllImport(QPDF_DLL, EntryPoint = "qpdf_cleanup", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void qpdf_cleanup(ref IntPtr qpdfData);

        /// <summary>
        /// Read data from the buffer pointed to by buffer of size size.  Use the optional
        /// password to unlock the pdf.  The optional description data is used in error
        /// messages only and will sometimes be referred to as the "file name" when
        /// reporting errors.  If description is an empty string, it will be changed to
        /// "memory buffer" for error handling purposes.  The buffer must contain valid
        /// pdf data for the pdf version indicated in its header.  Because the input
        /// buffer is not copied, it is illegal to delete the buffer while qpdf is still
        /// holding a reference to it.  In general, you should be sure never to delete a
        /// buffer that is passed to qpdf_read_memory while you are still using the qpdf
        /// object pointed to by the qpdf context.  See README.libqpdf for additional
        /// details.
        /// </summary>
        /// <param name="qpdf">handle for qpdf</param>
        /// <param name="description">optional</param>
        /// <param name="buffer">input buffer</param>
        /// <param name="size">size of input buffer is count</param>
        /// <param name="password">optional</param>
        /// <returns>0 ok, nonzero if failure</returns>
        [DllImport(QPDF_DLL, EntryPoint = "qpdf_read_memory", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int qpdf_read_memory(IntPtr qpdf, string description, ref byte buffer, ulong size, IntPtr password);

        /// <summary>
        /// Determines how streams are generated.  See the enum in
        /// qpdf-c.h for available modes.
        /// </summary>
        /// <param name="qpdf">handle for qpdf</param>
        /// <param name="mode">object_stream_mode_e::o_s_disable</param>
        [DllImport(QPDF_DLL, EntryPoint = "qpdf_set_object_stream_mode", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void qpdf_set_object_stream_mode(IntPtr qpdf, int mode);

        /// <summary>
        /// Enable or disable QDF mode.
        /// </summary>
        /// <param name="qpdf">handle</param>
        /// <param name="value">Value of true indicates qpdf format</param>
        [DllImport(QPDF_DLL, EntryPoint = "qpdf_set_qdf_mode", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void qpdf_set_qdf_mode(IntPtr qpdf, int value);

        /// <summary>
        /// All output operations go through this call.  If qpdf_init_write_memory
        /// has been called, the output is directed to memory.
        /// </summary>
        /// <param name="qpdf">handle for qpdf</param>
        /// <returns>0 ok, nonzero if failure</returns>
        [DllImport(QPDF_DLL, EntryPoint = "qpdf_write", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int qpdf_write(IntPtr qpdf);

        /// <summary>
        /// Configures libqpdf to write to memory.  Output will be held internally by
        /// libqpdf until you call qpdf_get_buffer_length and qpdf_get_buffer.
        /// The memory is released when the qpdf structure is freed.
        /// </summary>
        /// <param name="qpdf">handle for qpdf</param>
        /// <returns>0 ok, nonzero if failure</returns>
        [DllImport(QPDF_DLL, EntryPoint = "qpdf_init_write_memory", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int qpdf_init_write_memory(IntPtr qpdf);

        /// <summary>
        /// Returns the length of the buffer created as a result of a call to qpdf_write
        /// when qpdf_write_memory.  See README.libqpdf for additional details.
        /// </summary>
        /// <param name="qpdf">handle for qpdf</param>
        /// <returns>buffer size in bytes</returns>
        [DllImport(QPDF_DLL, EntryPoint = "qpdf_get_buffer_length", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int qpdf_get_buffer_length(IntPtr qpdf);

        /// <summary>
        /// Returns a pointer to an internal buffer created as a result of a call to
        /// qpdf_write.  The length of the buffer is stored in an unsigned long which can
        /// be retrieved using qpdf_get_buffer_length.  The buffer is owned by qpdf, and
        /// you should neither attempt to free it yourself nor assume that it is available
        /// after the qpdf struct has been destroyed.  See README.libqpdf for additional
        /// details.
        /// </summary>
        /// <param name="qpdf">handle for qpdf</param>
        /// <returns>IntPtr to buffer</returns>
        [DllImport(QPDF_DLL, EntryPoint = "qpdf_get_buffer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr qpdf_get_buffer(IntPtr qpdf);
        #endregion

        /// <summary>
        /// Stores the service that makes sure the native qpdf library is available; calling it
        /// again replaces the previous service for all later conversions.
        /// </summary>
        public static void Initialize(IQpdfLoaderService qpdfLoaderService) {
            QpdfHelper.mQpdfLoaderService = qpdfLoaderService;
        }


        /// <summary>
        /// Rewrites the PDF in QDF form and neutralizes its text-showing operators.
        /// </summary>
        /// <param name="inputStream">stream of bytes</param>
        /// <returns>a stream holding the processed PDF</returns>
        public static MemoryStream GetTextlessPdf(MemoryStream inputStream)
        {
            // A missing service and a failed load both end here, before any native call, so no
            // qpdf entry point is invoked unless the library reports itself loaded.
            if (QpdfHelper.mQpdfLoaderService == null || !QpdfHelper.mQpdfLoaderService.EnsureLoaded()) {

                throw new ApplicationException("Failed to load QPDF.");

            }

            // Both start empty so the finally block can tell which resources were actually
            // acquired if an exception is thrown part-way, for example when qpdf_init itself
            // fails.
            IntPtr pdfPtr = IntPtr.Zero;
            GCHandle inputHandle = default(GCHandle);

            try
            {
                //Initialize qpdf
                pdfPtr = qpdf_init();

                //Rewind to the begining of stream
                inputStream.Position = 0;

                //Convert stream to byte array
                byte[] inputBytes = inputStream.ToArray();
                // The array is pinned because qpdf_read_memory keeps referring to this buffer
                // instead of copying it, so the garbage collector must not move it before
                // qpdf_cleanup runs. An empty input stream gives a zero-length array, and taking
                // ref inputBytes[0] on the next call then throws IndexOutOfRangeException before
                // qpdf is reached. No password is passed.
                inputHandle = GCHandle.Alloc(inputBytes, GCHandleType.Pinned);

                //We have to read the input
                int qpdfRetCode = qpdf_read_memory(pdfPtr, string.Empty, ref inputBytes[0], (ulong)inputBytes.Length, IntPtr.Zero);

                //Check for bad things.
                if (qpdfRetCode != 0)
                    throw new Exception("QPDF failed to read the data from the input stream.");

                //Now we want to write this data to a buffer
                qpdfRetCode = qpdf_init_write_memory(pdfPtr);

                //Check for bad things.
                if (qpdfRetCode != 0)
                {
                    // Any nonzero return code aborts the conversion. The exception carries no qpdf
                    // error text, but the finally block still releases the context and the pinned
                    // input.
                    throw new Exception("QPDF failed at initialize write.");
                }

                //Set QDF mode so we can drop all text
                qpdf_set_qdf_mode(pdfPtr, 1);

                //Not create compressed streams
                qpdf_set_object_stream_mode(pdfPtr, 0);

                // Output must already be routed to memory and both writer settings applied before
                // this call, because qpdf_write is where those choices take effect. QDF mode
                // leaves content streams uncompressed, so the text operators appear as plain text
                // for the regular expression below.
                qpdfRetCode = qpdf_write(pdfPtr);

                //Check for bad things.
                if (qpdfRetCode != 0)
                {
                    throw new Exception("QPDF failed to write processed PDF.");
                }

                //Grab the ouput buffer
                int outputLength = qpdf_get_buffer_length(pdfPtr);
                // The pointer refers to memory owned by the qpdf context, which becomes invalid
                // after qpdf_cleanup, so its contents are copied into a managed array before the
                // finally block runs.
                IntPtr outputPtr = qpdf_get_buffer(pdfPtr);

                byte[] processedBytes = new byte[outputLength];

                //Copy the output into managed memory
                Marshal.Copy(outputPtr, processedBytes, 0, outputLength);

                // Code page 28591 (Latin-1) maps each byte to exactly one character and back.
                // Decoding to a string for the regex and re-encoding afterwards therefore leaves
                // every untouched byte as it was, including binary stream data.
                string processedOutput = Encoding.GetEncoding(28591).GetString(processedBytes);

                //Neutralize text-showing operators
                processedOutput = Regex.Replace(processedOutput, "TJ[\r]?\n", "JT\n", RegexOptions.IgnoreCase);

                // The replacement is case-insensitive, so both operator spellings are caught. A
                // line ending "[(Hi)] TJ\r\n" becomes "[(Hi)] JT\n", and "(Hi) Tj\n" becomes "(Hi)
                // JT\n". A carriage return before the newline is dropped, so each such match makes
                // the output one byte shorter.
                MemoryStream processedStream = new MemoryStream(Encoding.GetEncoding(28591).GetBytes(processedOutput));

                // The returned stream starts at position 0 and belongs to the caller; the input
                // stream is not disposed here.
                return processedStream;
            }
            finally
            {
                //Cleanup
                if (pdfPtr != IntPtr.Zero)
                    qpdf_cleanup(ref pdfPtr);
                // The context is destroyed first and only then is the pin released, so qpdf never
                // holds a reference to input memory that the collector is free to move.
                if (inputHandle.IsAllocated)
                    inputHandle.Free();
            }
        }
    }
}
