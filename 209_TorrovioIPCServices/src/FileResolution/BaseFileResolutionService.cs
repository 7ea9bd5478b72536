/*
 * Hosts an RPC server that answers file-location requests from another process by passing them to
 * the subclass lookups. Start first uses the same lookup to find the interop library, then
 * initializes interop from that library's directory. It then opens a server whose name is unique
 * per process, and Stop tears that server down. Each request arrives as UTF-8 JSON, is resolved
 * through one of the two abstract overloads, and is answered as UTF-8 JSON.
 */
using System;
using System.Text;

using Newtonsoft.Json;

using RaltaRix;
using Torrovio.Interop;
using Torrovio.Shared;

namespace Torrovio.IPC.Services.FileResolution
{
	/// <summary>
	/// File uri resolution mechanism
	/// </summary>
	public abstract class BaseFileResolutionService
	{
		protected IServiceProvider mServiceProvider;
		private readonly ILogger mLogger;
		private RpcServer mRpcServer;
		private const string INTEROP_FILE = "Torrovio.Interop.dll";

		public BaseFileResolutionService(IServiceProvider serviceProvider, ILogger logger)
		{
			if (serviceProvider == null)
			{
				throw new ArgumentNullException(nameof(serviceProvider));
			}

			mServiceProvider = serviceProvider;
			mLogger = logger;
		}

		public bool Start()
		{
			// Repeated calls do nothing while a server exists and report true without
			// reinitializing interop.
			if (mRpcServer != null)
			{
				return true;
			}
			
			// The subclass lookup is reused with an empty version and token to find the interop
			// library itself; a null, blank or semicolon-separated result aborts startup with an
			// exception.
			var interopFile = GetFileLocation(INTEROP_FILE, string.Empty, string.Empty);
			if (string.IsNullOrWhiteSpace(interopFile))
			{
				// An exception is thrown instead of a false-response because
				// if runtime.exe (sandboxed process) could not load interop.dll, communication is blocked anyway thus it's fair
				// to let runtime.exe notice the communication is broken.
				throw new ApplicationException("Could not find file: " + INTEROP_FILE);
			}

			if (interopFile.Contains(";"))
			{
				throw new ApplicationException("GetFileLocation returns a list when expecting single file location for: " + INTEROP_FILE);
			}

			var fileDirectory = PathEx.GetDirectoryName(interopFile);
			try
			{
				IpcInterop.Initialize(fileDirectory);
			}
			catch (Exception e)
			{
				mLogger.LogError("Runtime", e, "Failed to load IPC interop.");
				return false;
			}

			mRpcServer = new RpcServer(RemoteConfigConstants.ConfigServerName);
			mRpcServer.OnRpcMessage += RpcServer_OnRpcMessage;
			bool result = mRpcServer.Start();
			mLogger.LogInformation("Runtime", $"Created RPC server with name: {RemoteConfigConstants.ConfigServerName}, started: {result}");
			// On failure the handler is detached and the field is cleared so a later Start can
			// retry; otherwise the check at the top would report success for a server that never
			// started.
			if (!result)
			{
				mRpcServer.OnRpcMessage -= RpcServer_OnRpcMessage;
				mRpcServer = null;
			}
			return result;
		}

		protected abstract string GetFileLocation(string imageName, string version, string token);
		protected abstract string GetFileLocation(string imageName, string tfm, string version, string token);

		public void Stop()
		{
			if (mRpcServer == null)
			{
				return;
			}

			if (mRpcServer != null)
			{
				mRpcServer.Stop();
				mRpcServer.OnRpcMessage -= RpcServer_OnRpcMessage;
				mRpcServer = null;
			}
		}

		/// <summary>
		/// Handles OnRpcMessage messages from the runtime
		/// </summary>
		private uint RpcServer_OnRpcMessage(int methodId, byte[] request, out byte[] response)
		{
			response = null;

			if (methodId == (int)RemoteConfigConstants.Methods.GetFileLocation)
			{
				string jsonMessage = Encoding.UTF8.GetString(request);
				var message = JsonConvert.DeserializeObject<GetFileLocationMessage>(jsonMessage);

				ResolvedFileLocation result = new ResolvedFileLocation();
				// A blank TFM selects the three-argument lookup, and any other TFM is passed to
				// the four-argument overload.
				if (string.IsNullOrWhiteSpace(message.TFM))
				{
					result.ImagePath = GetFileLocation(message.ImageName, message.Version, message.Token);
				}
				else
				{
					result.ImagePath = GetFileLocation(message.ImageName, message.TFM, message.Version, message.Token);
				}

				string jsonResult = JsonConvert.SerializeObject(result);
				response = Encoding.UTF8.GetBytes(jsonResult);
				// Zero means success; any other method id falls through to 30001 with a null
				// response.
				return 0;
			}

			return 30001;
		}
	}
}
