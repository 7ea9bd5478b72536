using System;
namespace Torrovio.Interop
{
   /// <summary>
   /// The Flag Options for the Torrovio.Scout.Interop.Initialize and Torrovio.Scout.Interop.InitializeCitrix methods
   /// </summary>
   [Flags]
   public enum ScoutInitialization
   {
      DEBUG_PRIVILEGES   = 0x00000001,  /// Add privileges to debug processes
      HOOKING            = 0x00000002,  /// Initialize hooking
      SHARED_MEMORY      = 0x00000004,  /// Initialize shared memory
      IPC                = 0x00000008,  /// Initialize the IPC system
      SUPERTRACE         = 0x00000010,  /// Templated constructs that simplify trace calls
      WINQUEUE           = 0x00000020,  /// Windows Driver system for managing IO requests between user and kernel mode
      ALL                = 0x0000003F   /// Convenience constant for initializing everything
   }

   /// <summary>
   /// OS Versions that exactly match what Windows defines
   /// </summary>
   public enum OSVersion
   {
      Unknown = 0,            /// Version could not be determined
      Windows2000 = 1,        /// Windows.Version.Major = 5, Minor = 0
      WindowsXP = 2,          /// Windows.Version.Major = 5, Minor = 1
      WindowsServer2003 = 3,  /// Windows.Version.Major = 5, Minor = 2
      WindowsVista = 4,       /// Windows.Version.Major = 6, Minor = 0
      WindowsServer2008 = 5,  /// Windows.Version.Major = 6, Minor = 0
      Windows7 = 6,           /// Windows.Version.Major = 6, Minor = 1

   }

   /// <summary>
   /// OS Architectures enum for weird situations like Windows XP on Intel Chips, or Windows 7, etc...
   /// </summary>
   public enum OSArchitecture
   {
      Unknown = 0,  /// Architecture could not be determined
      x32     = 1,
      x64     = 2
   }

   /// <summary>
   /// http://msdn2.microsoft.com/en-us/library/system.diagnostics.tracelevel.aspx
   /// replicated here to allow scripts to set trace levels.  
   /// </summary>
   // need uint here so users can OR this into other uints
   public enum TraceLevel : uint
   {
      None = 0,
      /// <summary>
      /// Represents critical error checks.
      /// </summary>
      Critical = 9,
      /// <summary>
      /// Represents normal error checks.
      /// </summary>
      Error = 10,
      /// <summary>
      /// Represents warning error checks.
      /// </summary>
      Warning = 20,
      /// <summary>
      /// Represents informational messages.
      /// </summary>
      Info = 30,
      /// <summary>
      /// Represents all error checks (verbose).
      /// </summary>
      Verbose = 40,
      /// <summary>
      /// Represents the finest messages, below verbose (the brokers' and translators' step traces).
      /// </summary>
      Trace = 50,
   }

   /// <summary>
   /// Mirrors Constances.h #pragma mask_sources
   /// http://msdn2.microsoft.com/en-us/library/system.diagnostics.traceoptions.aspx
   /// </summary>
   // UInt32 is just safer with large numbers in C++
   [Flags]
   public enum TraceSource : uint
   {
      None = 0,
      // Used by interop core
      Interop       = 0x00000001,
      Exceptions    = 0x00000002,
      Pebs          = 0x00000004,
      Modules       = 0x00000008,
      Heaps         = 0x00000010,

      Process       = 0x00000020,
      Environment   = 0x00000080,

      Instruction   = 0x00000030,
      Function      = 0x00000040,

      Injection     = 0x00000100,
      Hooking       = 0x00000200, 
      IPC           = 0x00000400,
      SharedMemory  = 0x00000800,
      Tracing       = 0x00001000,
      Service       = 0x00002000,
      Security      = 0x00004000,
      InteropServer = 0x00008000,
      BrokerInit    = 0x00010000,
      BrokerHook    = 0x00020000,
      BrokerSubclass= 0x00040000,
      Broker        = 0x00080000,
      Matching      = 0x00100000,
      Web           = 0x00200000,
      Windows       = 0x00400000,
      Adapters      = 0x00800000,
      Framework     = 0x01000000,
      CitrixDriver  = 0x02000000,
      Robot         = 0x04000000,
      AppAndBroker  = 0x08000000,
      BrokerFramework = 0x10000000,
      Initialization= 0x20000000,
      // And for script usage
      Debug         = 0x40000000,
      External      = 0x80000000,

      All = 0xFFFFFFFF
   }
}
