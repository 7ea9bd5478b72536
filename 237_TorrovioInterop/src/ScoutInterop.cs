using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Torrovio.Interop
{
   /// <summary>
   /// Stands in for the native tracing and diagnostics library: trace calls go to the process's trace output
   /// (<see cref="System.Diagnostics.Trace"/> and the listeners its configuration gives it), filtered by the
   /// source mask; the bitness checks and the DLL export analysis read the PE headers of the files themselves.
   /// </summary>
   public static class ScoutInterop
   {
      /// <summary>
      /// The trace sources that are traced; a call whose source shares no bit with it is dropped.
      /// </summary>
      public static TraceSource trcSourceMask = TraceSource.All;

      private static string sSearchPath;

      public static bool IsInitialized { get; private set; }

      /// <param name="searchPath">The folder of the native modules; modules named without a folder are looked for there.</param>
      public static void Initialize( string searchPath )
      {
         sSearchPath = searchPath;
         IsInitialized = true;
      }

      /// <summary>
      /// Writes a trace message of <paramref name="level"/> for <paramref name="source"/>; nothing is written before
      /// <see cref="Initialize"/>, for <see cref="TraceLevel.None"/>, or for a source outside <see cref="trcSourceMask"/>.
      /// </summary>
      public static void Trace( TraceSource source, TraceLevel level, string format, params object[] args )
      {
         if( !IsInitialized || level == TraceLevel.None || ( source & trcSourceMask ) == 0 )
            return;

         string message = format ?? string.Empty;
         if( args != null && args.Length > 0 )
         {
            try
            {
               message = string.Format( message, args );
            }
            catch( FormatException )
            {
               // a bad format string still gets traced, as it stands
            }
         }

         System.Diagnostics.Trace.WriteLine( string.Format( "[{0}] [{1}] [{2}] {3}", GetLevelName( level ), source,
                                                            Process.GetCurrentProcess().Id, message ) );
      }

      /// <summary>
      /// Traces <paramref name="ex"/> as an error: its type, message and stack, then those of each inner exception.
      /// </summary>
      public static void TraceException( TraceSource source, Exception ex )
      {
         if( ex == null )
            return;

         var text = new StringBuilder( "Exception occurred" );
         int depth = 1;
         for( Exception current = ex; current != null; current = current.InnerException, depth++ )
         {
            text.AppendLine();
            text.AppendFormat( "{0}) {1}: {2}", depth, current.GetType().FullName, current.Message );
            if( current.StackTrace != null )
               text.AppendLine().Append( current.StackTrace );
         }

         Trace( source, TraceLevel.Error, "{0}", text.ToString() );
      }

      // levels between the named ones count as the next less severe one
      private static string GetLevelName( TraceLevel level )
      {
         if( level <= TraceLevel.Critical ) return "Critical";
         if( level <= TraceLevel.Error ) return "Error";
         if( level <= TraceLevel.Warning ) return "Warning";
         if( level <= TraceLevel.Info ) return "Info";
         return "Verbose";
      }

      public static bool Is64BitOS()
      {
         return Environment.Is64BitOperatingSystem;
      }

      /// <summary>
      /// Whether the process <paramref name="pid"/> runs as a 64-bit process.
      /// </summary>
      public static bool IsProcess64Bit( int pid )
      {
         if( pid == Process.GetCurrentProcess().Id )
            return Environment.Is64BitProcess;

         if( Environment.OSVersion.Platform == PlatformID.Win32NT )
         {
            if( !Environment.Is64BitOperatingSystem )
               return false;

            using( Process process = Process.GetProcessById( pid ) )
            {
               bool isWow64;
               if( !IsWow64Process( process.Handle, out isWow64 ) )
                  throw new System.ComponentModel.Win32Exception( Marshal.GetLastWin32Error() );
               return !isWow64;
            }
         }

         // elsewhere the process's executable tells: an ELF file's class byte is 2 for 64-bit
         using( var stream = new FileStream( "/proc/" + pid + "/exe", FileMode.Open, FileAccess.Read ) )
         {
            var ident = new byte[5];
            return stream.Read( ident, 0, 5 ) == 5 && ident[0] == 0x7F && ident[1] == 'E' && ident[4] == 2;
         }
      }

      /// <summary>
      /// Whether the module <paramref name="modulePath"/> is a 64-bit (PE32+) image.
      /// A name without a folder is looked for in the search path, then in the folders of PATH.
      /// </summary>
      public static bool Is64BitModule( string modulePath )
      {
         using( var reader = new BinaryReader( File.OpenRead( ResolveModule( modulePath ) ) ) )
         {
            return ReadPeHeaders( reader ).Is64Bit;
         }
      }

      /// <summary>
      /// Reads the names and addresses of the functions the DLL exports, from its export table, without loading it.
      /// </summary>
      /// <returns>The result, or null when the file is no PE image.</returns>
      public static DllExportAnalysisResult AnalyzeDllExports( string dllPath )
      {
         using( var reader = new BinaryReader( File.OpenRead( ResolveModule( dllPath ) ) ) )
         {
            PeHeaders headers;
            try
            {
               headers = ReadPeHeaders( reader );
            }
            catch( BadImageFormatException )
            {
               return null;
            }

            var result = new DllExportAnalysisResult { Is64Bit = headers.Is64Bit, Exports = new ExportInfo[0] };
            long exportDirectory = headers.ToFileOffset( headers.ExportTableRva );
            if( headers.ExportTableRva == 0 || exportDirectory < 0 )
               return result;

            reader.BaseStream.Position = exportDirectory + 24;
            uint numberOfNames = reader.ReadUInt32();
            uint addressOfFunctions = reader.ReadUInt32();
            uint addressOfNames = reader.ReadUInt32();
            uint addressOfNameOrdinals = reader.ReadUInt32();

            var exports = new List<ExportInfo>();
            for( uint i = 0; i < numberOfNames; i++ )
            {
               reader.BaseStream.Position = headers.ToFileOffset( addressOfNames ) + i * 4;
               uint nameRva = reader.ReadUInt32();
               reader.BaseStream.Position = headers.ToFileOffset( addressOfNameOrdinals ) + i * 2;
               ushort ordinal = reader.ReadUInt16();
               reader.BaseStream.Position = headers.ToFileOffset( addressOfFunctions ) + ordinal * 4;
               uint functionRva = reader.ReadUInt32();

               reader.BaseStream.Position = headers.ToFileOffset( nameRva );
               string name = ReadAnsiString( reader );
               exports.Add( new ExportInfo { Name = name, Rva = functionRva, EstimatedArgCount = EstimateArgCount( name, headers.Is64Bit ) } );
            }

            result.Exports = exports.ToArray();
            return result;
         }
      }

      // A __stdcall name decorated as "_Name@N" takes N bytes of arguments, four a 32-bit argument; else unknown (-1)
      private static int EstimateArgCount( string name, bool is64Bit )
      {
         int at = name.LastIndexOf( '@' );
         int bytes;
         if( is64Bit || at <= 0 || !int.TryParse( name.Substring( at + 1 ), out bytes ) )
            return -1;
         return bytes / 4;
      }

      private static string ReadAnsiString( BinaryReader reader )
      {
         var bytes = new List<byte>();
         for( byte b = reader.ReadByte(); b != 0; b = reader.ReadByte() )
            bytes.Add( b );
         return Encoding.ASCII.GetString( bytes.ToArray() );
      }

      private static string ResolveModule( string modulePath )
      {
         if( string.IsNullOrEmpty( modulePath ) )
            throw new ArgumentException( "No module named", "modulePath" );
         if( File.Exists( modulePath ) || Path.IsPathRooted( modulePath ) )
            return modulePath;

         var folders = new List<string>();
         if( !string.IsNullOrEmpty( sSearchPath ) )
            folders.Add( sSearchPath );
         folders.AddRange( ( Environment.GetEnvironmentVariable( "PATH" ) ?? string.Empty ).Split( Path.PathSeparator ) );
         foreach( string folder in folders )
         {
            if( folder.Length == 0 )
               continue;
            string candidate = Path.Combine( folder, modulePath );
            if( File.Exists( candidate ) )
               return candidate;
         }
         throw new FileNotFoundException( "Module not found", modulePath );
      }

      private class PeHeaders
      {
         public bool Is64Bit;
         public uint ExportTableRva;
         public uint[] SectionRva, SectionVirtualSize, SectionRawOffset, SectionRawSize;

         /// <returns>The file offset of <paramref name="rva"/>, or -1 when no section holds it.</returns>
         public long ToFileOffset( uint rva )
         {
            for( int i = 0; i < SectionRva.Length; i++ )
            {
               uint size = Math.Max( SectionVirtualSize[i], SectionRawSize[i] );
               if( rva >= SectionRva[i] && rva < SectionRva[i] + size )
                  return rva - SectionRva[i] + SectionRawOffset[i];
            }
            return -1;
         }
      }

      private static PeHeaders ReadPeHeaders( BinaryReader reader )
      {
         Stream stream = reader.BaseStream;
         try
         {
            if( reader.ReadUInt16() != 0x5A4D ) // "MZ"
               throw new BadImageFormatException( "No DOS header" );
            stream.Position = 0x3C;
            stream.Position = reader.ReadUInt32();
            if( reader.ReadUInt32() != 0x00004550 ) // "PE\0\0"
               throw new BadImageFormatException( "No PE signature" );

            // COFF header
            reader.ReadUInt16(); // Machine
            ushort numberOfSections = reader.ReadUInt16();
            stream.Position += 12;
            ushort sizeOfOptionalHeader = reader.ReadUInt16();
            reader.ReadUInt16(); // Characteristics

            long optionalHeader = stream.Position;
            ushort magic = reader.ReadUInt16();
            if( magic != 0x10B && magic != 0x20B )
               throw new BadImageFormatException( "Unknown optional header" );

            var headers = new PeHeaders { Is64Bit = magic == 0x20B };
            long dataDirectories = optionalHeader + ( headers.Is64Bit ? 112 : 96 );
            stream.Position = dataDirectories - 4;
            uint numberOfRvaAndSizes = reader.ReadUInt32();
            if( numberOfRvaAndSizes > 0 )
               headers.ExportTableRva = reader.ReadUInt32();

            stream.Position = optionalHeader + sizeOfOptionalHeader;
            headers.SectionRva = new uint[numberOfSections];
            headers.SectionVirtualSize = new uint[numberOfSections];
            headers.SectionRawOffset = new uint[numberOfSections];
            headers.SectionRawSize = new uint[numberOfSections];
            for( int i = 0; i < numberOfSections; i++ )
            {
               stream.Position += 8; // Name
               headers.SectionVirtualSize[i] = reader.ReadUInt32();
               headers.SectionRva[i] = reader.ReadUInt32();
               headers.SectionRawSize[i] = reader.ReadUInt32();
               headers.SectionRawOffset[i] = reader.ReadUInt32();
               stream.Position += 16;
            }
            return headers;
         }
         catch( EndOfStreamException ex )
         {
            throw new BadImageFormatException( "The file ends inside its headers", ex );
         }
      }

      /// <summary>
      /// Brings <paramref name="hwnd"/> to the foreground. Phase 1 asks for it plainly; when Windows refuses,
      /// phase 2 joins the input of the current foreground window's thread and asks again.
      /// </summary>
      /// <param name="phase1">Receives whether phase 1 alone succeeded.</param>
      /// <returns>Whether the window is now in the foreground; false where there is no user32.</returns>
      public static bool ExecuteSetForegroundWindow( IntPtr hwnd, ref bool phase1 )
      {
         phase1 = false;
         if( Environment.OSVersion.Platform != PlatformID.Win32NT )
            return false;

         phase1 = SetForegroundWindow( hwnd );
         if( phase1 )
            return true;

         uint unused;
         uint foregroundThread = GetWindowThreadProcessId( GetForegroundWindow(), out unused );
         uint currentThread = GetCurrentThreadId();
         bool attached = foregroundThread != currentThread && AttachThreadInput( currentThread, foregroundThread, true );
         try
         {
            BringWindowToTop( hwnd );
            return SetForegroundWindow( hwnd ) || GetForegroundWindow() == hwnd;
         }
         finally
         {
            if( attached )
               AttachThreadInput( currentThread, foregroundThread, false );
         }
      }

      [DllImport( "kernel32.dll", SetLastError = true )]
      [return: MarshalAs( UnmanagedType.Bool )]
      private static extern bool IsWow64Process( IntPtr hProcess, out bool wow64Process );

      [DllImport( "kernel32.dll" )]
      private static extern uint GetCurrentThreadId();

      [DllImport( "user32.dll" )]
      [return: MarshalAs( UnmanagedType.Bool )]
      private static extern bool SetForegroundWindow( IntPtr hWnd );

      [DllImport( "user32.dll" )]
      [return: MarshalAs( UnmanagedType.Bool )]
      private static extern bool BringWindowToTop( IntPtr hWnd );

      [DllImport( "user32.dll" )]
      private static extern IntPtr GetForegroundWindow();

      [DllImport( "user32.dll" )]
      private static extern uint GetWindowThreadProcessId( IntPtr hWnd, out uint processId );

      [DllImport( "user32.dll" )]
      [return: MarshalAs( UnmanagedType.Bool )]
      private static extern bool AttachThreadInput( uint idAttach, uint idAttachTo, [MarshalAs( UnmanagedType.Bool )] bool fAttach );
   }
}
