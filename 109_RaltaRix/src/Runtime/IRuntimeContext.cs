/*
 * Runtime context lifecycle contract. Connect, Initialize, Start, Stop, Open, Run and Close act on
 * the context, and boolean properties report the connected, started, running, proxy and
 * deserialized states. Events announce connection, initialization, start, deserialization and the
 * loading of design components.
 */
using System;
using System.Runtime.Serialization;
using VeracodeAttributes;
using RaltaRix.ComponentModel;
using RaltaRix.Design;
using RaltaRix.Serialization;

namespace RaltaRix.Runtime
{
	#region IRuntimeContext

	public delegate void ContextEventHandler( object sender, ContextEventArgs e );
	
	public interface IRuntimeContext : IDeserializationCallback, IPostDeserialization, IPostInitialization
	{
		string Name { get; }
		IDesignComponent[] DesignComponents { get; }
		string UniqueId { get; set; }
		bool IsConnected { get; }
		bool IsStarted { get; }
		bool IsRunning { get; }
		bool IsProxy { get; }
		bool IsDeserialized { get; }

		void Connect();
		void Initialize();
		void Start();
		void Stop();
		/// <summary>
		/// Returns a bool answer, separate from Stop, which returns nothing.
		/// </summary>
		bool QueryStop();
		event EventHandler Connected;
		event ContextEventHandler Initialized;
		event ContextEventHandler Started;
		event ContextEventHandler DeserializationFinished;
		event ContextEventHandler DeserializationCompleteFinished;
		event ContextEventHandler InitialiizationCompleteFinished;
		event FileNameEventHandler DesignComponentLoading ;
		event FileNameEventHandler DesignComponentLoaded ;

		bool Open();
		void Run();
		void Close();
	}

	#endregion  

    #region IRuntimeShutdown

    /// <summary>
    /// Pairs a Shutdown call with a Stopping event.
    /// </summary>
    public interface IRuntimeShutdown
    {
        void Shutdown();
        event EventHandler Stopping;
    }

    #endregion
}
