/*
 * Runs every call into a native OCR engine on one background thread, with callers waiting for the
 * result. Public methods check their arguments and pack them into a WorkItem that names a worker.
 * DoWork then starts or restarts the engine thread under mEngineThreadLock, queues the item under
 * mWorkQueueLock, pulses the monitor and waits on the item's handle. ProcessWorkQueue builds the
 * AbbyyEngineLoader once, then repeatedly takes the first unfinished item, switches on its
 * FunctionName, and stores the outputs or the exception before signalling. The workers load images
 * or streams into an FRDocument, set processing parameters from AbbyyEngineParameters, then export
 * or read the results. Edit-distance and relative-position helpers support matching text against a
 * prompt.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using FREngine;
using RaltaRix.Diagnostics;

namespace RaltaRix.OCR
{
	public static partial class AbbyyHelper
	{
		/// <summary>
		/// Passed to InitializeEngine as the customer project identifier, next to the license file
		/// path and LICENSE_KEY.
		/// </summary>
		private const string ENGINE_PRODUCT_ID = @"YOUR_ABBYY_CUSTOMER_PROJECT_ID";
		private const string LICENSE_KEY = @"YOUR_ABBYY_LICENSE_PASSWORD";
		/// <summary>
		/// Relative to EnvironmentProperties.AllUsersPath, and used only when the OCR_LICENSE_FILE
		/// environment variable is empty or unset.
		/// </summary>
		private const string ENGINE_LICENSE_RELATIVE_PATH_AND_NAME = @"ABBYY\SDK\12\Licenses\YOUR-LICENSE-SERIAL.ABBYY.locallicense";
		/// <summary>
		/// Relative to EnvironmentProperties.UserPath; the combined folder is passed to the engine
		/// as both its temp folder and its data folder.
		/// </summary>
		private const string ENGINE_CACHE_RELATIVE_PATH = @"ABBYY\SDK\12\Cache";
		/// <summary>
		/// Predefined profile that the PDF, XML and text extraction workers load before every
		/// request; it resets engine settings before processing.
		/// </summary>
		private const string ENGINE_PROFILE = @"TextExtraction_Accuracy";
		/// <summary>
		/// Default wait for one queued request, in milliseconds: 300000 ms is five minutes.
		/// RecognizeOpticalMarks lets the caller override it.
		/// </summary>
		private const int WORK_ITEM_TIMEOUT = 300000;
		/// <summary>
		/// How long InitializeAbbyyThread waits, in milliseconds (30 seconds), for the engine
		/// thread to report that loading finished.
		/// </summary>
		private const int WORK_THREAD_INITIALIZATION_TIMEOUT = 30000;
		/// <summary>
		/// Used when ScanLanguage is empty, and as the fallback when the requested language is not
		/// among the engine's predefined languages.
		/// </summary>
		private const string DEFAULT_LANGUAGE = @"English";
		/// <summary>
		/// Name of an environment variable that gives the root folder of the engine binaries; when
		/// it is unset, the application path is used.
		/// </summary>
		private const string OCR_ROOT = @"TORROVIO_OCR_ESSENTIALS";
		/// <summary>
		/// Name of an environment variable that gives the full license file path, which overrides
		/// the all-users default location.
		/// </summary>
		private const string OCR_LICENSE_FILE = @"TORROVIO_OCR_ESSENTIALS_LICENSE";

		#region Members

		/// <summary>
		/// Held in DoWork around the check-and-start of the engine thread, so that concurrent
		/// callers cannot both call InitializeAbbyyThread.
		/// </summary>
		private static readonly object mEngineThreadLock = new object();
		/// <summary>
		/// Guards mWorkQueue and is also the monitor the engine thread waits on; DoWork and
		/// DisposeEngineThread pulse it to wake that thread.
		/// </summary>
		private static readonly object mWorkQueueLock = new object();

		/// <summary>
		/// Manual-reset event that the engine thread sets once it has finished trying to build the
		/// loader, whether it succeeded or not. It is reset only on a failed start.
		/// </summary>
		private static readonly EventWaitHandle mWorkThreadInitializeWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
		/// <summary>
		/// Set by the engine thread as its last step after leaving its loop and disposing the
		/// loader. DoWork waits on it before starting a replacement thread.
		/// </summary>
		private static readonly EventWaitHandle mWorkThreadTerminationWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
		/// <summary>
		/// Null until the first DoWork call. It stays non-null after DisposeEngineThread, which
		/// tells DoWork to wait for termination and then restart.
		/// </summary>
		private static Thread mEngineThread;
		/// <summary>
		/// Pending and finished requests. Each caller removes its own item after waiting, and the
		/// engine thread processes the first item whose Done is false.
		/// </summary>
		private static List<WorkItem> mWorkQueue;
		/// <summary>
		/// Loop condition for ProcessWorkQueue. InitializeAbbyyThread sets it; DisposeEngineThread
		/// and a failed initialization clear it.
		/// </summary>
		private static bool mRunWorkThread;
		/// <summary>
		/// Exception thrown while constructing the loader on the engine thread, rethrown by
		/// InitializeAbbyyThread on the caller's thread.
		/// </summary>
		private static Exception mWorkThreadException;

		#endregion Members

		#region AbbyyEngineHelper class

		/// <summary>
		/// Owns the dynamically loaded engine library and the IEngine it creates. Construction
		/// loads the DLL, resolves three exports and initializes the engine; Dispose deinitializes
		/// the engine and frees the library when it reports it can unload. It is created and
		/// disposed only on the engine thread in ProcessWorkQueue.
		/// </summary>
		private class AbbyyEngineLoader : IDisposable
		{
			private IEngine mEngine;
			public IEngine Engine { get { return mEngine; } }

			private IntPtr mDllHandle;
			private InitializeEngine mInitializeEngine;
			private DeinitializeEngine mDeinitializeEngine;
			private DllCanUnloadNow mDllCanUnloadNow;

			/// <summary>
			/// LoadLibraryEx flag that makes Windows search for the DLL's dependencies starting in
			/// the folder of the DLL being loaded rather than the executable's folder.
			/// </summary>
			private const uint LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008;

			#region Pinvoke

			/// <summary>
			/// Win32 entry points used to load the engine DLL by path, look up its exported
			/// functions and release it.
			/// </summary>
			[DllImport("kernel32.dll", EntryPoint = "LoadLibraryEx")]
			static extern IntPtr LoadLibraryEx(string dllToLoad, IntPtr reserved, uint flags);

			[DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
			static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

			[DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
			static extern bool FreeLibrary(IntPtr hModule);

			/// <summary>
			/// Delegate signatures for the DLL's exports, called through function pointers. Each
			/// returns an HRESULT, and InitializeEngine passes strings as UTF-16.
			/// </summary>
			[UnmanagedFunctionPointer(CallingConvention.StdCall)]
			private delegate int DeinitializeEngine();
			[UnmanagedFunctionPointer(CallingConvention.StdCall)]
			private delegate int DllCanUnloadNow();
			/// <summary>
			/// Returns an HRESULT and hands back the created engine through the ref parameter; the
			/// four strings are the project id, license path, license password and folders.
			/// </summary>
			[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
			private delegate int InitializeEngine(
				string customerProjectId,
				string licensePath,
				string licensePassword,
				string tempFolder,
				string dataFolder,
				bool isSharedCPUCoresMode,
				ref IEngine engine);

			#endregion Pinvoke

			/// <summary>
			/// Runs in two phases with separate cleanup. A failure to load the DLL or find an
			/// export rethrows the original exception; a failure during license lookup or engine
			/// initialization is wrapped in AbbyyLicensingException. Either way the library is
			/// freed and every delegate is cleared before the exception leaves.
			/// </summary>
			public AbbyyEngineLoader()
			{
				String OCR_Root = Environment.GetEnvironmentVariable(OCR_ROOT);
				if (String.IsNullOrEmpty(OCR_Root))
				{
					// No environment override, so the binaries are expected under the
					// application's own folder.
					OCR_Root = EnvironmentProperties.ApplicationPath;
				}
				// Fixed 64-bit binary location below the chosen root; a process of another bitness
				// cannot load this DLL.
				string dllRelativePath = @"ABBYY\Bin64\FREngine.dll";
				string dllPath = Path.Combine(OCR_Root, dllRelativePath);

				mDllHandle = LoadLibraryEx(dllPath, IntPtr.Zero, LOAD_WITH_ALTERED_SEARCH_PATH);
				try
				{
					// LoadLibraryEx returns IntPtr.Zero on failure, for example when the file or
					// one of its dependencies is missing.
					if (mDllHandle == IntPtr.Zero)
					{
						throw new Exception("Unable to load ABBYY: Can't load " + dllPath);
					}
					// Each export is checked separately, so the exception names exactly which
					// function was missing.
					IntPtr initializeEngineHandle = GetProcAddress(mDllHandle, "InitializeEngine");
					if (initializeEngineHandle == IntPtr.Zero)
					{
						throw new Exception("Unable to load ABBYY: Can't find InitializeEngine function");
					}
					IntPtr deInitializeEngineHandle = GetProcAddress(mDllHandle, "DeinitializeEngine");
					if (deInitializeEngineHandle == IntPtr.Zero)
					{
						throw new Exception("Unable to load ABBYY: Can't find DeinitializeEngine function");
					}
					IntPtr dllCanUnloadNowHandle = GetProcAddress(mDllHandle, "DllCanUnloadNow");
					if (dllCanUnloadNowHandle == IntPtr.Zero)
					{
						throw new Exception("Unable to load ABBYY: Can't find DllCanUnloadNow function");
					}

					// Wraps the raw export addresses in managed delegates; they are valid only
					// while mDllHandle stays loaded.
					mInitializeEngine = (InitializeEngine)Marshal.GetDelegateForFunctionPointer(initializeEngineHandle, typeof(InitializeEngine));
					mDeinitializeEngine = (DeinitializeEngine)Marshal.GetDelegateForFunctionPointer(deInitializeEngineHandle, typeof(DeinitializeEngine));
					mDllCanUnloadNow = (DllCanUnloadNow)Marshal.GetDelegateForFunctionPointer(dllCanUnloadNowHandle, typeof(DllCanUnloadNow));
				}
				catch
				{
					// Collecting twice around WaitForPendingFinalizers lets finalizable wrappers
					// that are no longer reachable run before FreeLibrary removes the code they
					// refer to.
					mEngine = null;
					System.GC.Collect();
					GC.WaitForPendingFinalizers();
					GC.Collect();
					FreeLibrary(mDllHandle);
					mDllHandle = IntPtr.Zero;
					mInitializeEngine = null;
					mDeinitializeEngine = null;
					mDllCanUnloadNow = null;
					throw;
				}
				try
				{
					// License path lookup order: the OCR_LICENSE_FILE environment variable, then
					// the all-users default path, then that same path with one name fragment
					// substituted.
					string LicenseFilePath = Environment.GetEnvironmentVariable(OCR_LICENSE_FILE);
					if (String.IsNullOrEmpty(LicenseFilePath))
					{
						LicenseFilePath = Path.Combine(EnvironmentProperties.AllUsersPath, ENGINE_LICENSE_RELATIVE_PATH_AND_NAME);
						if (!File.Exists(LicenseFilePath))
						{
							// Used only when the default license file does not exist; the result
							// is not checked again, so a missing file surfaces as an
							// initialization error.
							LicenseFilePath = LicenseFilePath.Replace("Dalrera", "RaltaRix");
						}
					}
					string ENGINE_USER_PATH = Path.Combine(EnvironmentProperties.UserPath, ENGINE_CACHE_RELATIVE_PATH);

					// The same per-user cache folder serves as both the temp and the data folder,
					// and shared CPU cores mode is always requested. On success mEngine receives
					// the engine instance.
					int result = mInitializeEngine(ENGINE_PRODUCT_ID,
																				LicenseFilePath,
																				LICENSE_KEY,
																				ENGINE_USER_PATH,	// tempFolder
																				ENGINE_USER_PATH,	// dataFolder
																				true,							// isSharedCPUCoresMode
																				ref mEngine);
					// Throws only for a failure HRESULT, so success codes leave construction
					// complete.
					Marshal.ThrowExceptionForHR(result);
				}
				catch (Exception exceptionEngine)
				{
					mEngine = null;
					System.GC.Collect();
					GC.WaitForPendingFinalizers();
					GC.Collect();
					FreeLibrary(mDllHandle);
					mDllHandle = IntPtr.Zero;
					mInitializeEngine = null;
					mDeinitializeEngine = null;
					mDllCanUnloadNow = null;
					throw new AbbyyLicensingException(exceptionEngine.Message);
				}
			}


			#region IDisposable implementation

			/// <summary>
			/// Does nothing when no engine was created or Dispose already ran. After the engine
			/// reference is dropped and garbage collection has run, DllCanUnloadNow decides whether
			/// FreeLibrary is called.
			/// </summary>
			public void Dispose()
			{
				if (mEngine == null)
				{
					return;
				}
				// Clears the managed reference before deinitializing, so that the collection below
				// can finalize the wrapper around the engine.
				mEngine = null;
				mDeinitializeEngine();
				System.GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();
				int result = mDllCanUnloadNow();
				// 0 means the library agrees to unload. Any other result leaves it loaded, but the
				// handle is still forgotten.
				if (result == 0)
				{
					FreeLibrary(mDllHandle);
				}
				mDllHandle = IntPtr.Zero;
				mInitializeEngine = null;
				mDeinitializeEngine = null;
				mDllCanUnloadNow = null;
				// ThrowExceptionForHR throws only for failure HRESULTs; a positive "cannot unload
				// yet" code returns normally.
				Marshal.ThrowExceptionForHR(result);
			}

			#endregion IDisposable implementation

		}

		#endregion AbbyyEngineHelper class

		#region Work Thread classes

		/// <summary>
		/// Carries one request between a calling thread and the engine thread. The caller fills
		/// FunctionName and InputParameters. The engine thread sets OutputParameters, ReturnValue
		/// and Exception, then Done, then signals WaitHandle. A Done of false after the wait means
		/// the request never completed.
		/// </summary>
		private class WorkItem
		{
			public bool Done { get; set; }
			public string FunctionName { get; }
			public object[] InputParameters { get; }
			public object[] OutputParameters { get; set; }
			public bool ReturnValue { get; set; }
			public EventWaitHandle WaitHandle { get; }
			public Exception Exception { get; set; }

			public WorkItem(string functionName, object[] inputParameters)
			{
				Done = false;
				FunctionName = functionName;
				InputParameters = inputParameters;
				// Manual-reset, so once it is set, a wait that starts late still returns
				// immediately.
				WaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
				Exception = null;
			}
		}

		#endregion Work Thread classes

		#region ABBYY Engine Stream classes

		/// <summary>
		/// Adapts a .NET Stream to the engine's IFileWriter, so exported output goes to memory
		/// instead of a file. With preventClose true, the engine's Close call leaves the stream
		/// open for the caller to read.
		/// </summary>
		private class AbbyyStreamWriter : IFileWriter
		{
			private Stream mStream;
			private bool mPreventClose;

			public AbbyyStreamWriter(Stream stream, bool preventClose)
			{
				mStream = stream;
				mPreventClose = preventClose;
			}

			public void Close()
			{
				if (!mPreventClose)
				{
					mStream.Close();
				}
			}

			/// <summary>
			/// The file name and buffer size are ignored; all data goes to the wrapped stream at
			/// its current position.
			/// </summary>
			public void Open(string fileName, ref int bufferSize)
			{
			}

			public void Write(byte[] data)
			{
				mStream.Write(data, 0, data.Length);
			}
		}

		/// <summary>
		/// Adapts a .NET Stream to the engine's IReadStream, so the engine can read an image or PDF
		/// from memory. With preventClose true, the caller's stream survives the engine's Close
		/// call.
		/// </summary>
		private class AbbyyStreamReader : IReadStream
		{
			private readonly Stream mStream;
			private bool mPreventClose;

			public AbbyyStreamReader(Stream stream, bool preventClose)
			{
				mStream = stream;
				mPreventClose = preventClose;
			}

			public void Close()
			{
				if (!mPreventClose)
				{
					mStream.Close();
				}
			}

			/// <summary>
			/// Allocates a new buffer of the requested size on every call and returns the number of
			/// bytes actually read, which is 0 at the end of the stream.
			/// </summary>
			public int Read(out byte[] data, int count)
			{
				data = new byte[count];
				int read = mStream.Read(data, 0, count);

				return read;
			}
		}

		#endregion ABBYY Engine Stream classes

		#region Public API functions

		/// <summary>
		/// Search an image for a specific piece of text.  Identify the text's location in the
		/// image (Bounding Rectangle) and estimate how confident we are that we found the text.
		/// </summary>
		/// <param name="image">The image containing the 'prompt' text.</param>
		/// <param name="textPattern">The text prompt for which we are looking.</param>
		/// <param name="occurrence">The occurrence of the text pattern to find. 0-based, so 0 = first, 1 = second, etc.  -1 returns the LAST occurrence.</param>
		/// <param name="matchingStrategy">The technique for text matching to be used.  For example, this determines whether we need an exact match (on a case-insensitive test).</param>
		/// <param name="engineParameters">The AbbyyEngineParameters, specific to this engine type, that control how the engine operates.</param>
		/// <param name="textBounds">The bounding rectangle in the image that contains the textPattern.</param>
		/// <returns>True, if the search succeeded; false if the search failed.</returns>
		public static bool GetTextRectangle(
			Image image,
			string textPattern,
			int occurrence,
			AutomateChildParameters.MatchingStrategy matchingStrategy,
			AbbyyEngineParameters engineParameters,
			out Rectangle textBounds)
		{
			if (image == null)
			{
				throw new ArgumentNullException("image");
			}
			if (textPattern == null)
			{
				throw new ArgumentNullException("textPattern");
			}
			if (engineParameters == null)
			{
				throw new ArgumentNullException("engineParameters");
			}

			// The function name must match a case label in ProcessWorkQueue, and the array order
			// must match the casts in that case.
			WorkItem workItem = new WorkItem(
				"GetTextRectangleWorker",
				new object[] { image, textPattern, occurrence, matchingStrategy, engineParameters }
			);
			DoWork(workItem, WORK_ITEM_TIMEOUT);
			// Done is false when the wait timed out or the engine thread could not be restarted in
			// time; an exception from the worker is thrown by DoWork instead.
			if (!workItem.Done)
			{
				textBounds = new Rectangle();
				return false;
			}
			// Index 0 is the rectangle that ProcessWorkQueue stored for the GetTextRectangleWorker
			// case.
			textBounds = (Rectangle)workItem.OutputParameters[0];
			return workItem.ReturnValue;
		}

		/// <summary>
		/// Search an image for a specific piece of text.  Identify the text's location in the
		/// image (Bounding Rectangle) and estimate how confident we are that we found the text.
		/// 
		/// Optionally, provide a search position and distance to locate Adjacent text relative
		/// to the found text, with its own bounding rectangle.
		/// </summary>
		/// <param name="image">The image containing the 'prompt' text.</param>
		/// <param name="textPattern">The text prompt for which we are looking.</param>
		/// <param name="occurrence">The occurrence of the text pattern to find. 0-based, so 0 = first, 1 = second, etc.</param>
		/// <param name="matchingStrategy">The technique for text matching to be used.  For example, this determines whether we need an exact match (on a case-insensitive test).</param>
		/// <param name="searchPosition">Search for text that is adjacent in this position on the image.  For example, to search for a value that is alignedLeft of the prompt.</param>
		/// <param name="engineParameters">The AbbyyEngineParameters, specific to this engine type, that control how the engine operates.</param>
		/// <param name="foundBounds">The bounding rectangle in the image that contains the textPattern.</param>
		/// <param name="adjacentBounds">The bounding rectangle in the image that contains the adjacent text.</param>
		/// <param name="adjacentValue">The text that is adjacent to the location in the image that contains the textPattern.</param>
		/// <returns>True, if the search succeeded; false if the search failed.</returns>
		public static bool GetTextRectangleAndAdjacent(
			Image image,
			string textPattern,
			int occurrence,
			AutomateChildParameters.MatchingStrategy matchingStrategy,
			AutomateChildParameters.SearchPosition searchPosition,
			AbbyyEngineParameters engineParameters,
			out Rectangle foundBounds,
			out Rectangle adjacentBounds,
			out String adjacentValue)
		{
			if (image == null)
			{
				throw new ArgumentNullException("image");
			}
			if (textPattern == null)
			{
				throw new ArgumentNullException("textPattern");
			}
			if (engineParameters == null)
			{
				throw new ArgumentNullException("engineParameters");
			}

			// Six inputs, in the order that the GetTextRectangleAndAdjacentWorker case casts them;
			// searchPosition sits between matchingStrategy and engineParameters.
			WorkItem workItem = new WorkItem(
				"GetTextRectangleAndAdjacentWorker",
				new object[] { image, textPattern, occurrence, matchingStrategy, searchPosition, engineParameters }
			);
			DoWork(workItem, WORK_ITEM_TIMEOUT);
			// On timeout all three outputs get neutral values: empty rectangles and an empty
			// string.
			if (!workItem.Done)
			{
				foundBounds = new Rectangle();
				adjacentBounds = new Rectangle();
				adjacentValue = "";
				return false;
			}
			// Output order is found bounds, adjacent bounds, then adjacent text, as stored by the
			// dispatcher.
			foundBounds = (Rectangle)workItem.OutputParameters[0];
			adjacentBounds = (Rectangle)workItem.OutputParameters[1];
			adjacentValue = (String)workItem.OutputParameters[2];
			return workItem.ReturnValue;
		}

		/// <summary>
		/// Search an image within a specific region for a piece of text.  Return the text,
		/// and the location in the image (Bounding Rectangle).
		/// </summary>
		/// <param name="image">The image containing the 'target' text.</param>
		/// <param name="location">The bounding rectangle in the image in which to search for text.</param>
		/// <param name="engineParameters">The AbbyyEngineParameters, specific to this engine type, that control how the engine operates.</param>
		/// <param name="resultBounds">The bounding rectangle in the image that contains the result text.</param>
		/// <param name="result">The text that was found in the area of the image defined by location, a subset of the image.</param>
		/// <returns></returns>
		public static bool GetTextFromRectangle(
			Image image,
			Rectangle location,
			AbbyyEngineParameters engineParameters,
			out Rectangle resultBounds,
			out string result)
		{
			if (image == null)
			{
				throw new ArgumentNullException("image");
			}
			if (engineParameters == null)
			{
				throw new ArgumentNullException("engineParameters");
			}

			// The queued name lacks the Worker suffix, but the dispatcher maps it to
			// GetTextFromRectangleWorker.
			WorkItem workItem = new WorkItem("GetTextFromRectangle", new object[] { image, location, engineParameters });
			DoWork(workItem, WORK_ITEM_TIMEOUT);
			if (!workItem.Done)
			{
				resultBounds = new Rectangle();
				result = String.Empty;
				return false;
			}
			// Index 0 is the bounds and index 1 is the recognized text.
			resultBounds = (Rectangle)workItem.OutputParameters[0];
			result = (String)workItem.OutputParameters[1];
			return workItem.ReturnValue;
		}

		/// <summary>
		/// Results are written into the Result property of each non-null element of opticalMarks,
		/// not returned. The timeout can be set by the caller, and no arguments are checked here.
		/// </summary>
		public static bool RecognizeOpticalMarks(
			MemoryStream inputDocument, AbbyyOpticalMark[] opticalMarks, int milliseconds = WORK_ITEM_TIMEOUT)
		{

			// Create a WorkItem for this request
			WorkItem workItem = new WorkItem("RecognizeOpticalMarks",
																				new object[] { inputDocument, opticalMarks });
			// A negative timeout becomes an unlimited wait inside DoWork only while a stopped
			// thread is awaited; the item wait itself passes the value unchanged.
			DoWork(workItem, milliseconds);
			if (!workItem.Done)
			{
				return false;
			}
			return workItem.ReturnValue;
		}

		/// <summary>
		/// Export a stream to PDF.  Choose whether to OCR text and images.
		/// </summary>
		/// <param name="inputDocument">The input Document as a Stream.</param>
		/// <param name="isPdfInput"></param>
		/// <param name="ocrImagesAndText">Instruct the engine to recognize text in images.</param>
		/// <param name="textOnlyExport">PDF export only the extracted text (no image).</param>
		/// <param name="exportedDocument">The exported Document as a Stream.</param>
		/// <param name="engineParameters">The AbbyyEngineParameters, specific to this engine type, that control how the engine operates.</param>
		/// <returns></returns>
		public static bool ExportToPdf(
			MemoryStream inputDocument,
			bool isPdfInput,
			bool ocrImagesAndText,
			bool textOnlyExport,
			out MemoryStream exportedDocument,
			AbbyyEngineParameters engineParameters)
		{
			if (inputDocument == null)
			{
				throw new ArgumentNullException("inputDocument");
			}
			if (engineParameters == null)
			{
				throw new ArgumentNullException("engineParameters");
			}

			// isPdfInput, ocrImagesAndText and textOnlyExport are boxed as bools and unboxed by
			// the ExportToPdf case in the same order.
			WorkItem workItem = new WorkItem(
				"ExportToPdf",
				new object[] { inputDocument, isPdfInput, ocrImagesAndText, textOnlyExport, engineParameters }
			);
			DoWork(workItem, WORK_ITEM_TIMEOUT);
			if (!workItem.Done)
			{
				// On timeout the caller still receives a usable, empty stream rather than null.
				exportedDocument = new MemoryStream();
				return false;
			}
			// The returned MemoryStream was written by the engine, so its position is at the end;
			// rewind it before reading.
			exportedDocument = (MemoryStream)workItem.OutputParameters[0];
			return workItem.ReturnValue;
		}

		/// <summary>
		/// Export a stream to XML.  Optionally provide configuration XML for the export.  Choose whether to OCR text and images.
		/// </summary>
		/// <param name="inputDocument">The input Document as a Stream.</param>
		/// <param name="isPdfInput"></param>
		/// <param name="ocrImagesAndText">Instruct the engine to recognize text in images.</param>
		/// <param name="configXml">The XML configuration to use, if any is needed.</param>
		/// <param name="exportedDocument">The exported Document as a Stream.</param>
		/// <param name="engineParameters">The AbbyyEngineParameters, specific to this engine type, that control how the engine operates.</param>
		/// <returns></returns>
		public static bool ExportToXml(
			MemoryStream inputDocument,
			bool isPdfInput,
			bool ocrImagesAndText,
			string configXml,
			out MemoryStream exportedDocument,
			AbbyyEngineParameters engineParameters)
		{
			if (inputDocument == null)
			{
				throw new ArgumentNullException("inputDocument");
			}
			if (engineParameters == null)
			{
				throw new ArgumentNullException("engineParameters");
			}

			// configXml may be null or empty; the worker then exports with default XML settings.
			WorkItem workItem = new WorkItem(
				"ExportToXml",
				new object[] { inputDocument, isPdfInput, ocrImagesAndText, configXml, engineParameters }
			);
			DoWork(workItem, WORK_ITEM_TIMEOUT);
			if (!workItem.Done)
			{
				exportedDocument = new MemoryStream();
				return false;
			}
			// As with PDF export, the stream position is left at the end of the written data.
			exportedDocument = (MemoryStream)workItem.OutputParameters[0];
			return workItem.ReturnValue;
		}

		/// <summary>
		/// Extract text from a PDF.  Choose to OCR text and images.  The images themselves are not emitted, and text content is placed into a string.
		/// </summary>
		/// <param name="inputDocument">The input Document as a Stream.</param>
		/// <param name="isPdfInput"></param>
		/// <param name="ocrImagesAndText">Instruct the engine to recognize text in images.</param>
		/// <param name="extractedText">The text extracted, as a string.</param>
		/// <param name="engineParameters">The AbbyyEngineParameters, specific to this engine type, that control how the engine operates.</param>
		/// <returns></returns>
		public static bool ExtractTextFromPdf(
			MemoryStream inputDocument,
			bool isPdfInput,
			bool ocrImagesAndText,
			out string extractedText,
			AbbyyEngineParameters engineParameters)
		{
			// the null document is useful for scanning MICR fields.
			// we don't want to throw an exception in that case
			if (inputDocument != null && inputDocument.Length == 0)
			{
				// Only a non-null, zero-length stream is rejected; a null stream is passed through
				// to the worker.
				throw new ArgumentNullException("inputDocument");
			}
			if (engineParameters == null)
			{
				throw new ArgumentNullException("engineParameters");
			}

			// Four inputs; engineParameters is index 3 here, unlike the export methods, which pass
			// five.
			WorkItem workItem = new WorkItem(
				"ExtractTextFromPdf",
				new object[] { inputDocument, isPdfInput, ocrImagesAndText, engineParameters }
			);
			DoWork(workItem, WORK_ITEM_TIMEOUT);
			if (!workItem.Done)
			{
				extractedText = string.Empty;
				return false;
			}
			// The plain text of the whole processed document, as set by ExtractTextFromPdfWorker.
			extractedText = (string)workItem.OutputParameters[0];
			return workItem.ReturnValue;
		}

		/// <summary>
		/// Serialized access to the ABBYY engine param objects.
		/// </summary>
		/// <param name="docProcParams"></param>
		/// <param name="prepImageMode"></param>
		/// <returns></returns>
		public static bool GetEngineParamObjects(
			out DocumentProcessingParams docProcParams,
			out PrepareImageMode prepImageMode)
		{
			// Create a WorkItem for this request
			WorkItem workItem = new WorkItem(
				"GetEngineParamObjects",
				null
			);
			// The objects are created by the engine on its own thread and handed back to the
			// caller, typically to be filled in and passed back through AbbyyEngineParameters.
			DoWork(workItem, WORK_ITEM_TIMEOUT);
			if (!workItem.Done)
			{
				docProcParams = null;
				prepImageMode = null;
				return false;
			}
			docProcParams = (DocumentProcessingParams)workItem.OutputParameters[0];
			prepImageMode = (PrepareImageMode)workItem.OutputParameters[1];
			return workItem.ReturnValue;
		}

		/// <summary>
		/// Asks the engine thread to stop without waiting for it. Pulsing under the lock wakes a
		/// thread blocked in Monitor.Wait, so it sees mRunWorkThread false and exits. The next
		/// DoWork call waits for termination and then starts a new thread.
		/// </summary>
		public static void DisposeEngineThread()
		{
			// No thread has ever been started, so there is nothing to stop.
			if (mEngineThread == null)
			{
				return;
			}
			lock(mWorkQueueLock)
			{
				mRunWorkThread = false;
				Monitor.Pulse(mWorkQueueLock);
			}
		}
		#endregion Public API functions

		#region ABBYY work thread support

		/// <summary>
		/// Called only from DoWork while mEngineThreadLock is held. It creates a fresh queue,
		/// starts the thread, and blocks until the thread has tried to load the engine. On a
		/// timeout or a loader failure, the state is rolled back so that the next call tries again.
		/// </summary>
		private static void InitializeAbbyyThread()
		{
			mRunWorkThread = true;
			// A new list replaces any previous queue, so items left from an earlier thread are no
			// longer visible to the new one.
			mWorkQueue = new List<WorkItem>();
			mWorkThreadException = null;
			mEngineThread = new Thread(ProcessWorkQueue);
			mEngineThread.Start();
			// Returns false if the engine thread has not set the event within
			// WORK_THREAD_INITIALIZATION_TIMEOUT.
			if (!mWorkThreadInitializeWaitHandle.WaitOne(WORK_THREAD_INITIALIZATION_TIMEOUT))
			{
				mRunWorkThread = false;
				mEngineThread = null;
				mWorkThreadInitializeWaitHandle.Reset();
				throw new TimeoutException("Initialization of ABBYY work thread timed out.");
			}
			// The handle was set but loading failed; the loader's exception is rethrown to the
			// caller that triggered the start.
			if (mWorkThreadException != null)
			{
				mRunWorkThread = false;
				mEngineThread = null;
				mWorkThreadInitializeWaitHandle.Reset();
				throw mWorkThreadException;
			}
			return;
		}

		/// <summary>
		/// Body of the engine thread. The loader is built here, so that every engine call runs on
		/// the thread that initialized the engine. Each item is taken under the lock but processed
		/// outside it, so callers can enqueue while work runs. The loader is disposed when the loop
		/// ends.
		/// </summary>
		private static void ProcessWorkQueue()
		{
			AbbyyEngineLoader engineLoader = null;
			try
			{
				engineLoader = new AbbyyEngineLoader();
			}
			catch (Exception e)
			{
				Diagnostic.TraceError(TraceCategory.OCR, "OCR ProcessWorkQueue: Failed to initialize ABBYY engine: " + e.Message);
				mWorkThreadException = e;
			}
			finally
			{
				// Set in both outcomes, so InitializeAbbyyThread never waits the full timeout
				// because of a load failure.
				mWorkThreadInitializeWaitHandle.Set();
			}
			if (engineLoader == null)
			{
				// Loading failed; the exception is already recorded for InitializeAbbyyThread, and
				// the thread ends here.
				return;
			}
			using (engineLoader)
			{
				while (mRunWorkThread)
				{
					WorkItem workItem = null;
					lock (mWorkQueueLock)
					{
						// First unfinished item in insertion order. Finished items that callers
						// have not yet removed are skipped.
						foreach (WorkItem item in mWorkQueue)
						{
							if (!item.Done)
							{
								workItem = item;
								break;
							}
						}
						if (workItem == null)
						{
							// No pending work: wait until new work arrives or the thread is asked to terminate.
							if (!mRunWorkThread)
							{
								break;
							}
							// Releases the lock until DoWork or DisposeEngineThread pulses it;
							// continue then re-reads both the run flag and the queue.
							Monitor.Wait(mWorkQueueLock);
							continue;
						}
					}
					try
					{
						object[] input = workItem.InputParameters;
						// A name with no matching case runs nothing and leaves ReturnValue false
						// and OutputParameters null.
						switch (workItem.FunctionName)
						{
							case "GetTextRectangleWorker":
								{
									Rectangle textBounds;
									workItem.ReturnValue = GetTextRectangleWorker(
																	engineLoader, (Image)input[0], (String)input[1],
																	(int)input[2],
																	(AutomateChildParameters.MatchingStrategy)input[3],
																	(AbbyyEngineParameters)input[4],
																	out textBounds);
									workItem.OutputParameters = new object[] { textBounds };
									break;
								}

							case "GetTextRectangleAndAdjacentWorker":
								{
									Rectangle foundBounds;
									Rectangle adjacentBounds;
									String adjacentValue;
									workItem.ReturnValue = GetTextRectangleAndAdjacentWorker(
																	engineLoader, (Image)input[0], (String)input[1],
																	(int)input[2],
																	(AutomateChildParameters.MatchingStrategy)input[3],
																	(AutomateChildParameters.SearchPosition)input[4],
																	(AbbyyEngineParameters)input[5],
																	out foundBounds, out adjacentBounds, out adjacentValue);
									workItem.OutputParameters = new object[] { foundBounds, adjacentBounds, adjacentValue };
									break;
								}

							case "GetTextFromRectangle":
								{
									Rectangle resultBounds;
									String result;
									workItem.ReturnValue = GetTextFromRectangleWorker(
																	engineLoader, (Image)input[0],
																	(Rectangle)input[1], (AbbyyEngineParameters)input[2],
																	out resultBounds, out result);
									workItem.OutputParameters = new object[] { resultBounds, result };
									break;
								}

							case "ExportToPdf":
								{
									MemoryStream exportedDocument;
									workItem.ReturnValue = ExportToPdfWorker(
																	engineLoader,
																	(MemoryStream)input[0], (bool)input[1], (bool)input[2], (bool)input[3],
																	out exportedDocument,
																	(AbbyyEngineParameters)input[4]);
									workItem.OutputParameters = new object[] { exportedDocument };
									break;
								}

							case "ExportToXml":
								{
									MemoryStream exportedDocument;
									workItem.ReturnValue = ExportToXmlWorker(
																	engineLoader,
																	(MemoryStream)input[0], (bool)input[1], (bool)input[2], (string)input[3],
																	out exportedDocument,
																	(AbbyyEngineParameters)input[4]);
									workItem.OutputParameters = new object[] { exportedDocument };
									break;
								}

							case "ExtractTextFromPdf":
								{
									string extractedText;
									workItem.ReturnValue = ExtractTextFromPdfWorker(
																	engineLoader,
																	(MemoryStream)input[0], (bool)input[1], (bool)input[2],
																	out extractedText,
																	(AbbyyEngineParameters)input[3]);
									workItem.OutputParameters = new object[] { extractedText };
									break;
								}

							case "RecognizeOpticalMarks":
								{
									workItem.ReturnValue = RecognizeOpticalMarksWorker(
																   engineLoader,
																	(MemoryStream)input[0], (AbbyyOpticalMark[])input[1]);
																	// Empty output array, because the results are
																	// written into the AbbyyOpticalMark objects that the
																	// caller passed in.
																	workItem.OutputParameters = new object[] { };
									break;
								}

							case "GetEngineParamObjects":
								{
									// Creates fresh parameter objects from the engine; nothing is
									// processed, so the result is always true unless creation
									// throws.
									workItem.ReturnValue = true;
									workItem.OutputParameters = new object[]
									{
										engineLoader.Engine.CreateDocumentProcessingParams(),
										engineLoader.Engine.CreatePrepareImageMode()
									};
									break;
								}
						}
					}
					catch (Exception e)
					{
						// The exception is kept on the item so that DoWork can rethrow it on the
						// caller's thread after removing the item.
						workItem.ReturnValue = false;
						Diagnostic.TraceError(TraceCategory.OCR, $"OCR {nameof(ProcessWorkQueue)}: Work Item for function: {workItem.FunctionName} threw an exception: {e.Message}");
						workItem.Exception = e;
					}
					// Done is set before the handle, so a caller woken by the handle always sees
					// Done as true.
					workItem.Done = true;
					workItem.WaitHandle.Set();
				}
			}
			// Reached after the using block has disposed the loader; signals a DoWork call that is
			// waiting to start a replacement thread.
			mWorkThreadTerminationWaitHandle.Set();
		}

		/// <summary>
		/// Makes sure an engine thread is running, queues the item, and waits up to
		/// timeOutMilliseconds for it. The item is always removed from the queue afterwards. A
		/// worker exception is rethrown here, while a timeout only logs a warning and leaves Done
		/// false.
		/// </summary>
		private static void DoWork(
			WorkItem workItem,
			int timeOutMilliseconds = WORK_ITEM_TIMEOUT)
		{
			lock (mEngineThreadLock)
			{
				if (mEngineThread != null)
				{
					// A stop was requested earlier. The old thread must finish and dispose its
					// engine before a new one loads the library again.
					if (!mRunWorkThread)
					{
						// Any negative timeout becomes -1, which means wait forever; for example,
						// -5 turns into -1 while 1000 stays 1000.
						if (!mWorkThreadTerminationWaitHandle.WaitOne(timeOutMilliseconds > -1 ? timeOutMilliseconds : -1))
						{
							// The old thread did not stop in time, so the request is abandoned
							// without being queued.
							workItem.Done = false;
							return;
						}
						// Reset before restarting, so the next shutdown signals a fresh event.
						mWorkThreadTerminationWaitHandle.Reset();
						InitializeAbbyyThread();
					}
				}
				else
				{
					InitializeAbbyyThread();
				}
			}
			lock (mWorkQueueLock)
			{
				mWorkQueue.Add(workItem);
				// Wakes the engine thread if it is blocked in Monitor.Wait with an empty queue.
				Monitor.Pulse(mWorkQueueLock);
			}
			// On timeout the item stays queued until it is removed below; if the engine thread has
			// already taken it, that thread still finishes running it.
			if (!workItem.WaitHandle.WaitOne(timeOutMilliseconds))
			{
				// timeout occurred - log a warning
				Diagnostic.TraceWarning(TraceCategory.OCR, $"OCR {nameof(DoWork)}: Work Item for function: {workItem.FunctionName} timed out");
			}
			// either the work item is done - or it timed out.
			// clean up and return from the call to DoWork().
			lock (mWorkQueueLock)
			{
				// Removes the item whether it finished or timed out, so the queue does not grow
				// with abandoned requests.
				mWorkQueue.Remove(workItem);
				if (workItem.Exception != null)
				{
					throw workItem.Exception;
				}
			}
			return;
		}

		#endregion ABBYY work thread support

		#region ABBYY work functions

		/// <summary>
		/// Loads the input stream into a new document, adds one checkmark block per non-null mark,
		/// and recognizes the document once. Each block's state is then copied back into the
		/// matching mark. The document is closed whatever happens.
		/// </summary>
		private static bool RecognizeOpticalMarksWorker(
			AbbyyEngineLoader engineLoader,
			MemoryStream inputDocument,
			AbbyyOpticalMark [] opticalMarks)
		{
			var doc = engineLoader.Engine.CreateFRDocument();
			try
			{
			// preventClose true keeps the caller's MemoryStream open after the engine closes its
			// reader.
			doc.AddImageFileFromStream(new AbbyyStreamReader(inputDocument,true), null, null, null, "0");
			// Kept parallel to opticalMarks by index, so the block for each mark can be found
			// again after recognition.
			ICheckmarkBlock[] checkMarkBlocks = new ICheckmarkBlock[opticalMarks.Length];
			for(int cnt = 0; cnt < opticalMarks.Length; cnt++)
			{
				AbbyyOpticalMark opticalMark = opticalMarks[cnt];
				if(opticalMark == null)
				{
					// Null marks leave a null slot; the read-back loop skips those same indexes.
					checkMarkBlocks[cnt] = null;
					continue;
				}
				checkMarkBlocks[cnt] = AddOpticalMarkToDocument(engineLoader, doc, opticalMark);
			}
			// A single recognition pass over the whole document, after every block has been added.
			doc.Recognize(null, null);
			for(int cnt=0; cnt < opticalMarks.Length; cnt++)
			{
				if(opticalMarks[cnt]!=null)
					opticalMarks[cnt].Result = (AbbyyOpticalMarkState)checkMarkBlocks[cnt].CheckmarkState;
			}
			return true;
			}
			finally
			{
				// Closing releases the document's engine resources, whether recognition succeeded
				// or threw.
				doc.Close();
			}
		}

		/// <summary>
		/// The ABBYY engine doesn't have a programmatic API to create PDF output.  Instead, it has an API for creating PDF
		/// output from a processed document.  So, this function performs the OCR step on the image, then creates a virtual PDF.
		/// </summary>
		/// <param name="engineLoader">The initialized AbbyyEngineLoader used on the work thread.</param>
		/// <param name="inputDocument">The input Document.</param>
		/// <param name="ocrImagesAndText">Set to True to instruct the engine to recognize text in images.</param>
		/// <param name="textOnlyExport">Set to True to export only text to the PDF output, and not the image content.</param>
		/// <param name="exportedDocument">The output Document.</param>
		/// <param name="engineParameters">The AbbyyEngineParameters, specific to this engine type, that control how the engine operates.</param>
		/// <returns>True for Success, False for Failure.</returns>
		private static bool ExportToPdfWorker(
			AbbyyEngineLoader engineLoader,
			MemoryStream inputDocument,
			bool isPdfInput,
			bool ocrImagesAndText,
			bool textOnlyExport,
			out MemoryStream exportedDocument,
			AbbyyEngineParameters engineParameters)
		{
			// Created before any engine work, so the out parameter is assigned on every path that
			// returns normally.
			exportedDocument = new MemoryStream();
			Diagnostic.TraceInfo(TraceCategory.OCR, "OCR ExportToPdfWorker: Exporting to PDF document");
			// Loading the profile resets engine settings on every call, so one request's settings
			// do not carry into the next.
			engineLoader.Engine.LoadPredefinedProfile(ENGINE_PROFILE);
			FRDocument document = null;
			try
			{
				document = GetProcessedDocument(engineLoader, inputDocument, isPdfInput, ocrImagesAndText, engineParameters);
				PDFExportParams exportParameters = engineLoader.Engine.CreatePDFExportParams();
				// Maximum-quality scenario with embedded fonts; the text-only mode below is
				// applied on top of these.
				exportParameters.Scenario = PDFExportScenarioEnum.PES_MaxQuality;
				exportParameters.PDFFeatures.FontEmbeddingMode = FontEmbeddingModeEnum.FEM_Embed;

				if (textOnlyExport)
				{
					exportParameters.TextExportMode = PDFExportModeEnum.PEM_TextOnly;
				}

				// preventClose true is required: without it, the engine's Close would close
				// exportedDocument before the caller could read it.
				document.ExportToMemory(new AbbyyStreamWriter(exportedDocument, true), FileExportFormatEnum.FEF_PDF, exportParameters);
				return true;
			}
			finally
			{
				if (document != null)
				{
					// The document may be null if GetProcessedDocument threw, hence the check.
					document.Close();
				}
			}
		}

		/// <summary>
		/// Export to XML.  Optionally pass an XML configuration with load-time parameters for the XML export.
		/// </summary>
		/// <param name="engineLoader">The initialized AbbyyEngineLoader used on the work thread.</param>
		/// <param name="inputDocument">The input Document.</param>
		/// <param name="ocrImagesAndText">Set to True to instruct the engine to recognize text in images.</param>
		/// <param name="configXml">Optional XML configuration for the export.</param>
		/// <param name="exportedDocument">The output Document.</param>
		/// <param name="engineParameters">The AbbyyEngineParameters, specific to this engine type, that control how the engine operates.</param>
		/// <returns>True for Success, False for Failure.</returns>
		private static bool ExportToXmlWorker(
			AbbyyEngineLoader engineLoader,
			MemoryStream inputDocument,
			bool isPdfInput,
			bool ocrImagesAndText,
			string configXml,
			out MemoryStream exportedDocument,
			AbbyyEngineParameters engineParameters)
		{
			// Same flow as ExportToPdfWorker, plus an optional settings file that is created and
			// deleted within the call.
			exportedDocument = new MemoryStream();
			Diagnostic.TraceInfo(TraceCategory.OCR, "OCR ExportToXmlWorker: Exporting to XML");
			engineLoader.Engine.LoadPredefinedProfile(ENGINE_PROFILE);
			FRDocument document = null;
			string tempFile = String.Empty;
			try
			{
				document = GetProcessedDocument(engineLoader, inputDocument, isPdfInput, ocrImagesAndText, engineParameters);
				XMLExportParams exportParameters = engineLoader.Engine.CreateXMLExportParams();

				if (!String.IsNullOrEmpty(configXml))
				{
					// In this case, we have to save the provided parameters to a temporary file.
					tempFile = Path.GetTempPath() + "ToXmlParams-" + Guid.NewGuid() + ".xml";
					File.WriteAllText(tempFile, configXml);
					// LoadFromXML takes a file path, which is why the settings string is written
					// to disk first.
					exportParameters.LoadFromXML(tempFile);
				}
				document.ExportToMemory(new AbbyyStreamWriter(exportedDocument, true), FileExportFormatEnum.FEF_XML, exportParameters);
				return true;
			}
			finally
			{
				// remove the temporary configuration file (if we created one).
				if (!String.IsNullOrEmpty(tempFile))
				{
					// Deleted even if loading the settings or the export threw; tempFile is
					// non-empty only when the file was written.
					File.Delete(tempFile);
				}
				if (document != null)
				{
					document.Close();
				}
			}
		}

		/// <summary>
		/// Extract text from a PDF document.  The image content is not exported.
		/// </summary>
		/// <param name="engineLoader">The initialized AbbyyEngineLoader used on the work thread.</param>
		/// <param name="inputDocument">The input Document.</param>
		/// <param name="ocrImagesAndText">Set to True to instruct the engine to recognize text in images.</param>
		/// <param name="extractedText">The extracted text.</param>
		/// <param name="engineParameters">The AbbyyEngineParameters, specific to this engine type, that control how the engine operates.</param>
		/// <returns>True for Success, False for Failure.</returns>
		private static bool ExtractTextFromPdfWorker(
			AbbyyEngineLoader engineLoader,
			MemoryStream inputDocument,
			bool isPdfInput,
			bool ocrImagesAndText,
			out string extractedText,
			AbbyyEngineParameters engineParameters)
		{
			extractedText = string.Empty;

			Diagnostic.TraceInfo(TraceCategory.OCR, "OCR ExtractTextFromPdfWorker: Exporting to PDF document");
			engineLoader.Engine.LoadPredefinedProfile(ENGINE_PROFILE);
			FRDocument document = null;
			try
			{
				document = GetProcessedDocument(engineLoader, inputDocument, isPdfInput, ocrImagesAndText, engineParameters);
				// PlainText gives the document's whole recognized or extracted text as one string.
				extractedText = document.PlainText.Text;
				return true;
			}
			finally
			{
				if (document != null)
				{
					document.Close();
				}
			}
		}

		/// <summary>
		/// Adds pdfStream as the document's input, then processes it. The caller's PrepareImageMode
		/// is used when supplied, otherwise one built from the contrast flags. The caller's
		/// DocumentProcessingParams is used when supplied, otherwise RunAbbyyProcessing builds one
		/// with the primary dictionary.
		/// </summary>
		private static void ProcessAbbyyDocument(AbbyyEngineLoader engineLoader, FRDocument document, MemoryStream pdfStream, AbbyyEngineParameters engineParameters, bool existingTextOnly)
		{
			if (engineParameters.PrepareImageMode == null)
			{
				// Same inversion and low-quality settings that ProcessImage applies to bitmaps.
				var contrast = engineLoader.Engine.CreatePrepareImageMode();
				if (engineParameters.IsLightTextOnDarkBackground)
				{
					contrast.InvertImage = true;
				}
				if (engineParameters.IsLowQualityImage)
				{
					contrast.UseFastBinarization = true;
					contrast.EnhanceLocalContrast = true;
				}
				document.AddImageFileFromStream(new AbbyyStreamReader(pdfStream, true), null, contrast, null, "0");
			}
			else
			{
				document.AddImageFileFromStream(new AbbyyStreamReader(pdfStream, true), null, engineParameters.PrepareImageMode, null, "0");
			}
			if (engineParameters.DocProcessingParams == null)
			{
				RunAbbyyProcessing(engineLoader, document, engineParameters, true, existingTextOnly);
			}
			else
			{
				// Overwrites the language on the caller's own DocProcessingParams object, so the
				// change persists in engineParameters after the call.
				engineParameters.DocProcessingParams.PageProcessingParams.RecognizerParams.SetPredefinedTextLanguage(GetTextLanguage(engineLoader, engineParameters).InternalName);
				document.Process(engineParameters.DocProcessingParams);
			}
		}

		/// <summary>
		/// Maximum edit distance still treated as a match, chosen by the search string's length.
		/// Lengths 1, 5, 12 and 25 give 0, 1, 2 and 5; length 0 gives 1. From 20 upwards it is 20
		/// percent, truncated, so 20 gives 4.
		/// </summary>
		private static int GetMaxLevensteinDistance(int searchStringLength)
		{
			if (searchStringLength == 1)
			{
				return 0;
			}
			if (searchStringLength < 8)
			{
				return 1;
			}
			if (searchStringLength < 20)
			{
				return 2;
			}
			return (int)(searchStringLength * 0.2f);
		}

		/// <summary>
		/// Standard dynamic-programming edit distance: matrix[i, j] is the cost of turning the
		/// first i characters of input into the first j characters of the pattern. The comparison
		/// is case-sensitive. For example, "kitten" against "sitting" gives 3. An empty string
		/// gives the other string's length.
		/// </summary>
		private static int LevensteinDistance(string input, string comparisonPattern)
		{
			int[,] matrix = new int[input.Length + 1, comparisonPattern.Length + 1];

			// Base column: turning i characters into an empty pattern costs i deletions. The fill
			// happens in the loop's increment clause.
			for (int i = 0; i <= input.Length; matrix[i, 0] = i++)
			{
			}
			// Base row: building j pattern characters from nothing costs j insertions.
			for (int j = 0; j <= comparisonPattern.Length; matrix[0, j] = j++)
			{
			}
			for (int i = 1; i <= input.Length; i++)
			{
				for (int j = 1; j <= comparisonPattern.Length; j++)
				{
					var cost = (comparisonPattern[j - 1] == input[i - 1]) ? 0 : 1;
					// The minimum of deletion, insertion, and substitution or match, where cost is
					// 0 when the characters are equal.
					matrix[i, j] = Math.Min(
						Math.Min(matrix[i - 1, j] + 1, matrix[i, j - 1] + 1),
						matrix[i - 1, j - 1] + cost);
				}
			}
			return matrix[input.Length, comparisonPattern.Length];
		}

		/// <summary>
		/// Tests whether the distance limit, measured from the start, end or centre point the mode
		/// selects, stays inside the prompt's own extent in the search direction. For
		/// Right/FromStart with Left 100, Right 300 and limit 150: 250 &lt; 300, so true. For
		/// FromCenter, half the width is 100, and 350 &lt; 300 fails.
		/// </summary>
		private static bool CheckIsWithin(IParagraphLine promptBounds, AutomateChildParameters.SearchPosition position, AutomateChildParameters.DistanceFrom distanceFrom, int distanceLimit)
		{
			switch (position)
			{
				case AutomateChildParameters.SearchPosition.Right:
				switch (distanceFrom)
				{
					case AutomateChildParameters.DistanceFrom.FromStart:
					if (promptBounds.Left + distanceLimit < promptBounds.Right)
					{
						return true;
					}
					return false;

					case AutomateChildParameters.DistanceFrom.FromEnd:
					// For Right, the limit measured from the end edge is always reported as not
					// within.
					return false;

					case AutomateChildParameters.DistanceFrom.FromCenter:
					int x = (promptBounds.Right - promptBounds.Left) / 2;
					if (promptBounds.Left + x + distanceLimit < promptBounds.Right)
					{
						return true;
					}

					return false;
					default: return false;
				}

				case AutomateChildParameters.SearchPosition.Left:
				switch (distanceFrom)
				{
					case AutomateChildParameters.DistanceFrom.FromStart:
					// For Left, the start-based mode always returns false; only FromEnd and
					// FromCenter are evaluated.
					return false;

					case AutomateChildParameters.DistanceFrom.FromEnd:
					if (promptBounds.Right - distanceLimit > promptBounds.Left)
					{
						return true;
					}
					return false;

					case AutomateChildParameters.DistanceFrom.FromCenter:
					int i = (promptBounds.Right - promptBounds.Left) / 2;
					// Because Left cancels on both sides, this is true only when half the width
					// exceeds distanceLimit; for example, width 200 and limit 80 gives 100 > 80.
					if (promptBounds.Left + i - distanceLimit > promptBounds.Left)
					{
						return true;
					}

					return false;
					default: return false;
				}

				case AutomateChildParameters.SearchPosition.Below:
				switch (distanceFrom)
				{
					case AutomateChildParameters.DistanceFrom.FromStart:
					if (promptBounds.Top + distanceLimit < promptBounds.Bottom)
					{
						return true;
					}
					return false;

					case AutomateChildParameters.DistanceFrom.FromEnd:
					return false;

					case AutomateChildParameters.DistanceFrom.FromCenter:
					int y = (promptBounds.Bottom - promptBounds.Top) / 2;
					if (promptBounds.Top + y + distanceLimit < promptBounds.Bottom)
					{
						return true;
					}

					return false;
					default: return false;
				}

				case AutomateChildParameters.SearchPosition.Above:
				switch (distanceFrom)
				{
					case AutomateChildParameters.DistanceFrom.FromStart:
					return false;

					case AutomateChildParameters.DistanceFrom.FromEnd:
					if (promptBounds.Bottom - distanceLimit > promptBounds.Top)
					{
						return true;
					}
					return false;

					case AutomateChildParameters.DistanceFrom.FromCenter:
					int z = (promptBounds.Bottom - promptBounds.Top) / 2;
					// Like the Left case: true only when half the height exceeds distanceLimit.
					if (promptBounds.Top + z - distanceLimit > promptBounds.Top)
					{
						return true;
					}

					return false;
					default: return false;
				}

				default: return false;
			}
		}

		/// <summary>
		/// Decides whether a candidate line lies in the requested direction from the prompt and
		/// within the distance limit. It first requires the candidate to lie on that side and to
		/// overlap the prompt across the other axis. Then it measures from the prompt's start, end
		/// or centre. An unrecognized distanceFrom skips the limit check and accepts.
		/// </summary>
		private static bool CheckPosition(IParagraphLine promptBounds, IParagraphLine adjacentBounds, AutomateChildParameters.SearchPosition position, AutomateChildParameters.DistanceFrom distanceFrom, int distanceLimit)
		{
			switch (position)
			{
				case AutomateChildParameters.SearchPosition.Right:
				// For Right, the candidate's left edge must be past the prompt's left edge, and
				// the vertical spans must overlap.
				if (adjacentBounds.Left <= promptBounds.Left)
				{
					return false;
				}
				if (adjacentBounds.Bottom <= promptBounds.Top)
				{
					return false;
				}
				if (adjacentBounds.Top >= promptBounds.Bottom)
				{
					return false;
				}
				switch (distanceFrom)
				{
					case AutomateChildParameters.DistanceFrom.FromStart:
					if (promptBounds.Left + distanceLimit < adjacentBounds.Left)
					{
						return false;
					}
					break;

					case AutomateChildParameters.DistanceFrom.FromEnd:
					// For example, with prompt Right 300, limit 50 and candidate Left 320: 350 is
					// not below 320, so the candidate stays accepted.
					if (promptBounds.Right + distanceLimit < adjacentBounds.Left)
					{
						return false;
					}
					break;

					case AutomateChildParameters.DistanceFrom.FromCenter:
					int x = (promptBounds.Right - promptBounds.Left) / 2;
					if (promptBounds.Left + x + distanceLimit < adjacentBounds.Left)
					{
						return false;
					}
					break;
				}
				return true;

				case AutomateChildParameters.SearchPosition.Left:
				// For Left, the candidate's right edge must be before the prompt's right edge,
				// with vertical overlap.
				if (adjacentBounds.Right >= promptBounds.Right)
				{
					return false;
				}
				if (adjacentBounds.Bottom <= promptBounds.Top)
				{
					return false;
				}
				if (adjacentBounds.Top >= promptBounds.Bottom)
				{
					return false;
				}
				switch (distanceFrom)
				{
					case AutomateChildParameters.DistanceFrom.FromStart:
					// The candidate's right edge must reach within distanceLimit to the left of
					// the prompt's left edge; with Left 100 and limit 40, any Right of 60 or more
					// passes.
					if (promptBounds.Left - distanceLimit > adjacentBounds.Right)
					{
						return false;
					}
					break;

					case AutomateChildParameters.DistanceFrom.FromEnd:
					if (promptBounds.Right - distanceLimit > adjacentBounds.Right)
					{
						return false;
					}
					break;

					case AutomateChildParameters.DistanceFrom.FromCenter:
					int i = (promptBounds.Right - promptBounds.Left) / 2;
					if (promptBounds.Left + i - distanceLimit > adjacentBounds.Right)
					{
						return false;
					}
					break;
				}
				return true;

				case AutomateChildParameters.SearchPosition.Below:
				// For Below, the candidate's top must be lower than the prompt's top, and the
				// horizontal spans must overlap.
				if (adjacentBounds.Top <= promptBounds.Top)
				{
					return false;
				}
				if (adjacentBounds.Right <= promptBounds.Left)
				{
					return false;
				}
				if (adjacentBounds.Left >= promptBounds.Right)
				{
					return false;
				}
				switch (distanceFrom)
				{
					case AutomateChildParameters.DistanceFrom.FromStart:
					if (promptBounds.Top + distanceLimit < adjacentBounds.Top)
					{
						return false;
					}
					break;

					case AutomateChildParameters.DistanceFrom.FromEnd:
					if (promptBounds.Bottom + distanceLimit < adjacentBounds.Top)
					{
						return false;
					}
					break;

					case AutomateChildParameters.DistanceFrom.FromCenter:
					int y = (promptBounds.Bottom - promptBounds.Top) / 2;
					if (promptBounds.Top + y + distanceLimit < adjacentBounds.Top)
					{
						return false;
					}
					break;
				}
				return true;

				case AutomateChildParameters.SearchPosition.Above:
				// For Above, the candidate's bottom must be higher than the prompt's bottom, with
				// horizontal overlap.
				if (adjacentBounds.Bottom >= promptBounds.Bottom)
				{
					return false;
				}
				if (adjacentBounds.Right <= promptBounds.Left)
				{
					return false;
				}
				if (adjacentBounds.Left >= promptBounds.Right)
				{
					return false;
				}
				switch (distanceFrom)
				{
					case AutomateChildParameters.DistanceFrom.FromStart:
					if (promptBounds.Top - distanceLimit > adjacentBounds.Bottom)
					{
						return false;
					}
					break;

					case AutomateChildParameters.DistanceFrom.FromEnd:
					if (promptBounds.Bottom - distanceLimit > adjacentBounds.Bottom)
					{
						return false;
					}
					break;

					case AutomateChildParameters.DistanceFrom.FromCenter:
					int z = (promptBounds.Bottom - promptBounds.Top) / 2;
					if (promptBounds.Top + z - distanceLimit > adjacentBounds.Bottom)
					{
						return false;
					}
					break;
				}
				return true;

				default: return false;
			}
		}

		/// <summary>
		/// True when checkBounds is nearer to the prompt than the current candidate along the
		/// search direction. Ties return false, so an earlier candidate is kept.
		/// </summary>
		private static bool CheckIsCloser(IParagraphLine candidateBounds, IParagraphLine checkBounds, AutomateChildParameters.SearchPosition position)
		{
			switch (position)
			{
				case AutomateChildParameters.SearchPosition.Right:
				// Moving right, a smaller left edge is nearer; for example, 320 beats 400.
				if (checkBounds.Left < candidateBounds.Left)
				{
					return true;
				}
				return false;

				case AutomateChildParameters.SearchPosition.Left:
				if (checkBounds.Right > candidateBounds.Right)
				{
					return true;
				}
				return false;

				case AutomateChildParameters.SearchPosition.Below:
				if (checkBounds.Top < candidateBounds.Top)
				{
					return true;
				}
				return false;

				case AutomateChildParameters.SearchPosition.Above:
				// Moving up, a larger bottom edge is nearer to the prompt.
				if (checkBounds.Bottom > candidateBounds.Bottom)
				{
					return true;
				}
				return false;

				default: return false;
			}
		}

		/// <summary>
		/// Encodes the bitmap as PNG in memory and adds it as a page with contrast settings from
		/// the parameters, then runs full processing. The processed document is returned open, so
		/// the caller must Close it.
		/// </summary>
		private static FRDocument ProcessImage(
			AbbyyEngineLoader engineLoader,
			Image image,
			AbbyyEngineParameters engineParameters,
			bool usePrimaryDictionary = true)
		{
			FRDocument doc = engineLoader.Engine.CreateFRDocument();
			using (MemoryStream pngStream = new MemoryStream())
			{
				image.Save(pngStream, ImageFormat.Png);

				var contrast = engineLoader.Engine.CreatePrepareImageMode();
				if (engineParameters.IsLightTextOnDarkBackground)
				{
					contrast.InvertImage = true;
				}
				if (engineParameters.IsLowQualityImage)
				{
					contrast.UseFastBinarization = true;
					contrast.EnhanceLocalContrast = true;
				}

				// Save leaves the position at the end of the data, so it is rewound to let the
				// engine read from the first byte.
				pngStream.Position = 0;
				// preventClose false lets the engine's Close close the PNG stream; the using block
				// disposes it in any case.
				doc.AddImageFileFromStream(new AbbyyStreamReader(pngStream, false), null, contrast, null, "0");
			}
			// The primary or secondary dictionary is chosen by usePrimaryDictionary; existing text
			// is not required here because the input is a raster image.
			RunAbbyyProcessing(engineLoader, doc, engineParameters, usePrimaryDictionary, false);
			return doc;
		}

		/// <summary>
		/// Builds new DocumentProcessingParams on every call: language, synthesis, optional MICR,
		/// content reuse mode, optional dictionary, no skew correction and no barcode, separator,
		/// picture or vector detection. It then processes the document.
		/// </summary>
		private static void RunAbbyyProcessing(AbbyyEngineLoader engineLoader, FRDocument document, AbbyyEngineParameters engineParameters, bool usePrimaryDictionary, bool existingTextOnly)
		{
			var procParams = engineLoader.Engine.CreateDocumentProcessingParams();
			// Always sets a language first; a non-System dictionary type below can replace it.
			procParams.PageProcessingParams.RecognizerParams.SetPredefinedTextLanguage(GetTextLanguage(engineLoader, engineParameters).InternalName);
			procParams.PerformSynthesis = true;
			procParams.PageProcessingParams.ObjectsExtractionParams.DetectTextOnPictures = true;
			// MICR mode limits recognition to the E-13B text type and lets text types be detected
			// independently.
			if (engineParameters.ScanMicr)
			{
				procParams.PageProcessingParams.RecognizerParams.DetectTextTypesIndependently = true;
				procParams.PageProcessingParams.RecognizerParams.TextTypes = (int)TextTypeEnum.TT_MICR_E13B;
			}

			// CRM_ContentOnly when only existing document text is wanted; otherwise CRM_Auto lets
			// the engine decide.
			if (existingTextOnly)
			{
				procParams.PageProcessingParams.ObjectsExtractionParams.SourceContentReuseMode = SourceContentReuseModeEnum.CRM_ContentOnly;
			}
			else
			{
				procParams.PageProcessingParams.ObjectsExtractionParams.SourceContentReuseMode = SourceContentReuseModeEnum.CRM_Auto;
			}

			// Primary and secondary dictionaries are mutually exclusive, chosen by
			// usePrimaryDictionary. A System type keeps the predefined language set above.
			if (usePrimaryDictionary && engineParameters.PrimaryDictionaryType != AbbyyEngineParameters.DictionaryTypes.System)
			{
				procParams.PageProcessingParams.RecognizerParams.TextLanguage = GetRestrictedLanguageDictionary(engineLoader, engineParameters.PrimaryDictionaryType);
			}
			else if (!usePrimaryDictionary && engineParameters.SecondaryDictionaryType != AbbyyEngineParameters.DictionaryTypes.System)
			{
				procParams.PageProcessingParams.RecognizerParams.TextLanguage = GetRestrictedLanguageDictionary(engineLoader, engineParameters.SecondaryDictionaryType);
			}
			var preprocParams = procParams.PageProcessingParams.PagePreprocessingParams;
			preprocParams.CorrectSkew = ThreeStatePropertyValueEnum.TSPV_No;
			var pageAnalysisParams = procParams.PageProcessingParams.PageAnalysisParams;
			pageAnalysisParams.DetectBarcodes = false;
			pageAnalysisParams.DetectSeparators = false;
			pageAnalysisParams.DetectPictures = false;
			pageAnalysisParams.DetectVectorGraphics = false;

			// ScanLanguage is non-empty here, because GetTextLanguage above has already replaced
			// an empty value with English.
			SetupSynthesisParams(procParams.SynthesisParamsForDocument, engineParameters);
			document.Process(procParams);
		}

		/// <summary>
		/// Resolves engineParameters.ScanLanguage to an engine language, writing the default back
		/// into the parameters when the value is empty. Falls back to English with an error trace
		/// when the name is not found.
		/// </summary>
		private static ITextLanguage GetTextLanguage(AbbyyEngineLoader engineLoader, AbbyyEngineParameters engineParameters)
		{
			if (String.IsNullOrEmpty(engineParameters.ScanLanguage))
			{
				engineParameters.ScanLanguage = DEFAULT_LANGUAGE;
			}
			// The null-conditional operator yields null when Find returns no language, so an
			// unknown name leads to the fallback branch.
			var engineLanguage = engineLoader.Engine.PredefinedLanguages.Find(engineParameters.ScanLanguage)?.TextLanguage;
			if (engineLanguage == null)
			{
				Diagnostic.TraceError(TraceCategory.OCR, $"OCR {nameof(GetTextLanguage)}: Could not set language to {engineParameters.ScanLanguage}, using {DEFAULT_LANGUAGE} instead.");
				engineLanguage = engineLoader.Engine.PredefinedLanguages.Find(DEFAULT_LANGUAGE).TextLanguage;
			}
			return engineLanguage;
		}

		private static void SetupSynthesisParams(SynthesisParamsForDocument synParams, AbbyyEngineParameters engParams)
		{
			ScanLanguage language;
			// Turns "+" into "_And_" so that combined names parse; for example, "Japanese+English"
			// becomes Japanese_And_English. TryParse is case-sensitive here, and a name that does
			// not parse leaves the synthesis parameters unchanged.
			if (!Enum.TryParse(engParams.ScanLanguage.Replace("+", "_And_"), out language))
			{
				return;
			}
			// Only Chinese, Japanese, Korean and Armenian variants restrict the system font names;
			// every other language keeps the default filter.
			switch(language)
			{
				case ScanLanguage.ChinesePRC:
				case ScanLanguage.ChineseTaiwan:
				case ScanLanguage.ChinesePRC_And_English:
				case ScanLanguage.ChineseTaiwan_And_English:
					synParams.FontSet.SystemFontSet.FontNamesFilter = (int)SystemFontNameTypes.SFN_Chinese;
					break;

				case ScanLanguage.Japanese:
				case ScanLanguage.JapaneseModern:
				case ScanLanguage.Japanese_And_English:
					synParams.FontSet.SystemFontSet.FontNamesFilter = (int)SystemFontNameTypes.SFN_Japanese;
					break;

				case ScanLanguage.Korean:
				case ScanLanguage.KoreanHangul:
				case ScanLanguage.Korean_And_English:
					synParams.FontSet.SystemFontSet.FontNamesFilter = (int)SystemFontNameTypes.SFN_Korean;
					break;

				case ScanLanguage.ArmenianEastern:
				case ScanLanguage.ArmenianGrabar:
				case ScanLanguage.ArmenianWestern:
					synParams.FontSet.SystemFontSet.FontNamesFilter = (int)SystemFontNameTypes.SFN_Armenian;
					break;
			}
		}

		#endregion ABBYY work functions

		#region ABBYY scan language support

		/// <summary>
		/// Names that SetupSynthesisParams parses from the ScanLanguage string. Members have
		/// implicit values in declaration order, so inserting one shifts the value of every later
		/// member.
		/// </summary>
		public enum ScanLanguage
		{
			/// <summary>
			/// First member, so it is the enum's default value, 0.
			/// </summary>
			English,
			Abkhaz,
			Adyghe,
			Afrikaans,
			Agul,
			Albanian,
			Altaic,
			Arabic,
			ArmenianEastern,
			ArmenianGrabar,
			ArmenianWestern,
			Awar,
			Aymara,
			AzeriCyrillic,
			AzeriLatina,
			Bashkir,
			Basque,
			Bemba,
			Blackfoot,
			Breton,
			Bugotu,
			Bulgarian,
			Buryat,
			Belarusian,
			Catalan,
			Chamorro,
			Chechen,
			ChinesePRC,
			ChineseTaiwan,
			Chukcha,
			Chuvash,
			Corsican,
			CrimeanTatar,
			Croatian,
			Crow,
			Czech,
			Danish,
			Dargwa,
			Dungan,
			Dutch,
			EskimoCyrillic,
			EskimoLatin,
			Esperanto,
			Estonian,
			Even,
			Evenki,
			Faeroese,
			Farsi,
			Fijian,
			Finnish,
			DutchBelgian,
			French,
			Frisian,
			Friulian,
			GaelicScottish,
			Gagauz,
			Galician,
			Ganda,
			German,
			GermanNewSpelling,
			GermanLuxembourg,
			Greek,
			Guarani,
			Hani,
			Hausa,
			Hawaiian,
			Hebrew,
			Hungarian,
			Icelandic,
			Ido,
			Indonesian,
			Ingush,
			Interlingua,
			Irish,
			Italian,
			Japanese,
			JapaneseModern,
			Kabardian,
			Kalmyk,
			KarachayBalkar,
			Karakalpak,
			Kasub,
			Kawa,
			Kazakh,
			Khakas,
			Khanty,
			Kikuyu,
			Kirgiz,
			Kongo,
			Korean,
			Koryak,
			Kpelle,
			Kumyk,
			Kurdish,
			Lak,
			Lappish,
			Latin,
			Latvian,
			LatvianGothic,
			Lezgin,
			Lithuanian,
			Luba,
			Macedonian,
			Malagasy,
			Malay,
			Malinke,
			Maltese,
			Mansi,
			Maori,
			Mari,
			Maya,
			Miao,
			Minankabaw,
			Mohawk,
			RomanianMoldavia,
			Mongol,
			Mordvin,
			Nahuatl,
			Nenets,
			Nivkh,
			Nogay,
			NorwegianBokmal,
			NorwegianNynorsk,
			Nyanja,
			Occidental,
			Ojibway,
			OldSlavonic,
			OldEnglish,
			OldFrench,
			OldGerman,
			OldItalian,
			OldSpanish,
			Ossetic,
			Papiamento,
			PidginEnglish,
			Polish,
			PortugueseStandard,
			PortugueseBrazilian,
			Provencal,
			Quechua,
			RhaetoRomanic,
			Romanian,
			Romany,
			Ruanda,
			Rundi,
			RussianOldSpelling,
			Russian,
			Samoan,
			Selkup,
			SerbianCyrillic,
			SerbianLatin,
			Shona,
			Sioux,
			Slovak,
			Slovenian,
			Somali,
			Sorbian,
			Sotho,
			Spanish,
			Sunda,
			Swahili,
			Swazi,
			Swedish,
			Tabassaran,
			Tagalog,
			Tahitian,
			Tajik,
			Tatar,
			Thai,
			Tinpo,
			Tongan,
			Tswana,
			Tun,
			Turkish,
			Turkmen,
			TurkmenLatin,
			Tuvin,
			Udmurt,
			UighurCyrillic,
			UighurLatin,
			Ukrainian,
			UzbekCyrillic,
			UzbekLatin,
			Visayan,
			Vietnamese,
			Welsh,
			Wolof,
			Xhosa,
			Yakut,
			Yiddish,
			Zapotec,
			Zulu,
			Bulgarian_Address,
			Bulgarian_Address_City,
			Bulgarian_Address_Country,
			Bulgarian_Address_PhoneNumber,
			Bulgarian_Address_PhonePrefixes,
			Bulgarian_Address_Region,
			Bulgarian_Address_ZipCode,
			Bulgarian_Currency_ByDigits,
			Bulgarian_Currency_ByWords,
			Bulgarian_Currency_Names,
			Bulgarian_DateTime_MonthByWords,
			Bulgarian_HumanProperName,
			Bulgarian_HumanProperName_Initial,
			Bulgarian_HumanProperName_Name,
			Bulgarian_HumanProperName_Surname,
			Bulgarian_Number,
			Bulgarian_Number_ByWords,
			Croatian_Address,
			Croatian_Address_City,
			Croatian_Address_Country,
			Croatian_Address_PhoneNumber,
			Croatian_Address_PhonePrefixes,
			Croatian_Address_Region,
			Croatian_Address_Street,
			Croatian_Address_ZipCode,
			Croatian_Currency_ByDigits,
			Croatian_Currency_Names,
			Croatian_DateTime_MonthByWords,
			Croatian_HumanProperName,
			Croatian_HumanProperName_Initial,
			Croatian_HumanProperName_Name,
			Croatian_HumanProperName_Surname,
			Croatian_Number_ByWords,
			Czech_Address,
			Czech_Address_City,
			Czech_Address_CityDistricts,
			Czech_Address_PhoneNumber,
			Czech_Address_PhonePrefixes,
			Czech_Address_Street,
			Czech_Address_ZipCode,
			Czech_Currency_ByDigits,
			Czech_Currency_Names,
			Czech_DateTime_MonthByWords,
			Czech_DateTime_WeekDayByWords,
			Czech_HumanProperName,
			Czech_HumanProperName_Initial,
			Czech_HumanProperName_Name,
			Czech_HumanProperName_Surname,
			English_Address,
			English_Address_Abbreviation,
			English_Address_CityOfWorld,
			English_Address_Country,
			English_Address_PhoneNumber,
			English_Address_PhonePrefixes,
			English_Address_ZipCode,
			English_Canada_Address_ZipCode,
			English_DateTime_MonthByWords,
			English_HumanProperName,
			English_HumanProperName_Initial,
			English_HumanProperName_Name,
			English_HumanProperName_Surname,
			English_Number,
			English_Number_ByWords,
			English_UK_Address_City,
			English_UK_Address_Region,
			English_UK_Address_Zipcode,
			English_UK_Currency_ByDigits,
			English_UK_Currency_Names,
			English_US_Address,
			English_US_Address_City,
			English_US_Address_PhoneNumber,
			English_US_Address_State,
			English_US_Address_Street,
			English_US_Address_ZipCode,
			English_US_Currency_Abbreviation,
			English_US_Currency_ByDigits,
			English_US_Currency_ByWords,
			English_US_WellKnownCode_EIN,
			English_US_WellKnownCode_SSN,
			French_Address,
			French_Address_City,
			French_Address_PhoneNumber,
			French_Address_PhonePrefixes,
			French_Address_ZipCode,
			French_Currency_ByDigits,
			French_Currency_Names,
			French_DateTime_MonthByWords,
			French_HumanProperName,
			French_HumanProperName_Initial,
			French_HumanProperName_Name,
			French_HumanProperName_Surname,
			German_Abbreviation,
			German_Address,
			German_Address_City,
			German_Address_PhoneNumber,
			German_Address_PhonePrefixes,
			German_Address_Region,
			German_Address_Street,
			German_Address_ZipCode,
			German_Currency_ByDigits,
			German_Currency_Names,
			German_DateTime_MonthByWords,
			German_Firms,
			German_HumanProperName,
			German_HumanProperName_Initial,
			German_HumanProperName_Name,
			German_HumanProperName_Surname,
			Greek_Address,
			Greek_Address_City,
			Greek_Address_PhoneNumber,
			Greek_Address_PhonePrefixes,
			Greek_Address_Region,
			Greek_Address_Street,
			Greek_Address_ZipCode,
			Greek_Currency_ByDigits,
			Greek_Currency_Names,
			Greek_DateTime_MonthByWords,
			Greek_HumanProperName,
			Greek_HumanProperName_Name,
			Greek_HumanProperName_Surname,
			Hungarian_Address,
			Hungarian_Address_City,
			Hungarian_Address_Country,
			Hungarian_Address_PhoneNumber,
			Hungarian_Address_PhonePrefix,
			Hungarian_Address_Street,
			Hungarian_Address_ZipCode,
			Hungarian_Currency_ByDigits,
			Hungarian_Currency_Names,
			Hungarian_DateTime_MonthByWords,
			Hungarian_HumanProperName,
			Hungarian_HumanProperName_Initial,
			Hungarian_HumanProperName_Name,
			Hungarian_HumanProperName_Surname,
			Hungarian_Number_ByWords,
			Italian_Address,
			Italian_Address_City,
			Italian_Address_PhoneNumber,
			Italian_Address_PhonePrefix,
			Italian_Address_Street,
			Italian_Address_ZipCode,
			Italian_Currency_ByDigits,
			Italian_Currency_Names,
			Italian_DateTime_MonthByWords,
			Italian_HumanProperName,
			Italian_HumanProperName_Initial,
			Italian_HumanProperName_Name,
			Italian_HumanProperName_Surname,
			Neutral_Address_Email,
			Neutral_Address_TopLevelDomain,
			Neutral_ArabicIndianDigits,
			Neutral_Currency_Abbreviation,
			Neutral_Currency_International,
			Neutral_Currency_Prefixes,
			Neutral_Currency_Suffixes,
			Neutral_DateTime,
			Neutral_DateTime_DD_MM_YY,
			Neutral_DateTime_DD_MM_YYYY,
			Neutral_DateTime_DayByDigits,
			Neutral_DateTime_MM_DD_YY,
			Neutral_DateTime_MM_DD_YYYY,
			Neutral_DateTime_MonthByDigits,
			Neutral_DateTime_YearByDigits,
			Neutral_Number_Integer,
			Neutral_Number_Real,
			Neutral_Number_Roman,
			Neutral_Number_TwoDigits,
			Neutral_Number_UnsignedInteger,
			Neutral_Time_12_24hours,
			Neutral_Time_12hours,
			Neutral_Time_24hours,
			Neutral_WellKnownCode_ISBN,
			Polish_Abbreviation,
			Polish_Address,
			Polish_Address_City,
			Polish_Address_PhoneNumber,
			Polish_Address_PhonePrefix,
			Polish_Address_Streets,
			Polish_Address_ZipCode,
			Polish_Currency,
			Polish_Currency_Local,
			Polish_DateTime_MonthByWords,
			Polish_Firm,
			Polish_HumanProperName,
			Polish_HumanProperName_Initial,
			Polish_HumanProperName_Name,
			Polish_HumanProperName_Surname,
			Russian_Address,
			Russian_Address_City,
			Russian_Address_Country,
			Russian_Address_PhoneNumber,
			Russian_Address_Region,
			Russian_Address_Street,
			Russian_Address_ZipCode,
			Russian_Currency_ByDigits,
			Russian_Currency_Names,
			Russian_DateTime_Month,
			Russian_DateTime_MonthByRomanDigits,
			Russian_DateTime_MonthByWords,
			Russian_DateTime_YearByWords,
			Russian_HumanProperName,
			Russian_HumanProperName_Name,
			Russian_HumanProperName_Patronymic,
			Russian_HumanProperName_Surname,
			Russian_Number,
			Russian_WellKnownCode_BIC,
			Russian_WellKnownCode_INN,
			Russian_WellKnownCode_Passport,
			Serbian_Cyrillic_Address_District,
			Serbian_Cyrillic_Address_Municipalities,
			Serbian_Cyrillic_Address_Streets,
			Serbian_Cyrillic_Address_Towns,
			Serbian_Cyrillic_HumanProperName_Name,
			Serbian_Cyrillic_HumanProperName_Surname,
			Serbian_Cyrillic_Industry,
			Serbian_Latin_Address_District,
			Serbian_Latin_Address_Municipalities,
			Serbian_Latin_Address_Streets,
			Serbian_Latin_Address_Towns,
			Serbian_Latin_HumanProperName_Name,
			Serbian_Latin_HumanProperName_Surname,
			Serbian_Latin_Industry,
			Slovak_AcademicDegree,
			Slovak_Activity,
			Slovak_Address,
			Slovak_Address_City,
			Slovak_Address_Country,
			Slovak_Address_PhoneNumber,
			Slovak_Address_PhonePrefix,
			Slovak_Address_Region,
			Slovak_Address_Street,
			Slovak_Address_ZipCode,
			Slovak_Currency_ByDigits,
			Slovak_Currency_Names,
			Slovak_DateTime_MonthByWords,
			Slovak_DateTime_WeekDay,
			Slovak_Firm,
			Slovak_HumanProperName,
			Slovak_HumanProperName_Initial,
			Slovak_HumanProperName_Name,
			Slovak_HumanProperName_Surname,
			Slovak_TaxOffice,
			Spanish_HumanProperName_Name,
			Ukrainian_Address,
			Ukrainian_Address_Abbreviation,
			Ukrainian_Address_City,
			Ukrainian_Address_District,
			Ukrainian_Address_KievStreet,
			Ukrainian_Address_Region,
			Ukrainian_Address_ZIPcode,
			Ukrainian_Currency_ByDigits,
			Ukrainian_Currency_Names,
			Ukrainian_DateTime,
			Ukrainian_DateTime_MonthByWords,
			Ukrainian_HumanProperName,
			Ukrainian_HumanProperName_Initial,
			Ukrainian_HumanProperName_Name,
			Ukrainian_HumanProperName_Surname,
			KoreanHangul,
			RussianWithAccent,
			Mixed,
			Norwegian,
			/// <summary>
			/// Combined-language members reached from strings such as "ChinesePRC+English" after
			/// the "+" is replaced.
			/// </summary>
			ChinesePRC_And_English,
			ChineseTaiwan_And_English,
			Japanese_And_English,
			Korean_And_English,
			Arabic_And_English,
			AzeriLatin,
			Burmese,
			Chemistry,
			Japanese_Date,
			Pashto,
			Urdu
		}

		#endregion ABBYY scan language support
	}
}
