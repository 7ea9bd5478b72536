/*
 * Registers a TlbInterop server in the Running Object Table under a name built from the single
 * command-line token. It then signals the client through a named ready event and stays alive until
 * the client's shutdown event fires. Main keeps a ProductAssemblyResolver alive for the whole run.
 */
using Torrovio.Interop;
using RaltaRix.Utils.Interop;
using Torrovio.Updater.Models.Package;
using Torrovio.Updater.TypeManagement;
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Torrovio.Tlb.Interop.Host
{
	class Program
	{
		static void Main(string[] args)
		{
			using (ProductAssemblyResolver productAssemblyResolver = new ProductAssemblyResolver(Products.RUNTIME3, new string[]
			{
				Products.NATIVE_FOUNDATION
			}))
			{
				Run(args);
			}
		}

		/// <summary>
		/// NoInlining keeps Run a separate method, so the types it uses are resolved only after
		/// Main has created the resolver.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void Run(string[] args)
		{
			string folder = "\\";
			ScoutInterop.Initialize(folder);
			if (args.Length != 1)
			{
				ScoutInterop.Trace(TraceSource.InteropServer, TraceLevel.Error, string.Format("Torrovio.Tlb.Interop.Host.exe.  Invalid argument count: {0}", args.Length), Array.Empty<object>());
				return;
			}

			string token = args[0];

			string eventNameReady = "TorrovioTlbInteropServerReady-" + token;
			string eventNameShutdown = "TorrovioTlbInteropServerShutdown-" + token;
			// Both events must already exist, since OpenExisting throws rather than creating them.
			using (EventWaitHandle ewClientReady = EventWaitHandle.OpenExisting(eventNameReady))
			using (EventWaitHandle ewClientShutdown = EventWaitHandle.OpenExisting(eventNameShutdown))
			using (RunningObjectTable rot = new RunningObjectTable())
			{
				string name = "TorrovioTlbInteropServer:" + token;

				TlbInterop server = new TlbInterop();
				using (RunningObjectTable.ClassRegistration registration = rot.Register(name, server))
				{
					ewClientReady.Set();
					// After 600000 ms (ten minutes) without a shutdown signal, the method returns
					// anyway and the using blocks dispose the registration.
					ewClientShutdown.WaitOne(600000);
					return;
				}
			}
		}
	}
}
