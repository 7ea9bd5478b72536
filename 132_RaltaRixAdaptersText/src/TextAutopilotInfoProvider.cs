/*
 * Builds a two-level application model of a text-terminal screen: one screen node with id "0" and
 * one child node per entry of the adapter's field list, numbered 1..n in enumeration order.
 * GetApplicationModel first polls for a usable session through WaitForVisibility, then waits up to
 * 5000ms each for the first screen and for text changes to settle, going on even after a timeout.
 * GetTargetById and GetControlBoundingRectangle turn those ordinal ids back into fields by
 * enumerating the list again, so an id only points to the same field while the list keeps its
 * order. The control type config is loaded on first request and then cached.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Adapters.Text.Automation;
using RaltaRix.Diagnostics;
using Torrovio.RaltaRix.Models.Application;
using Torrovio.RaltaRix.Models.ControlTypes;
using Torrovio.Shared;

namespace RaltaRix.Adapters.Text;

public class TextAutopilotInfoProvider : ITextAutopilotInfoProvider
{
	private const string CLASS_NAME = "TextAutopilotInfoProvider";

	/// <summary>
	/// Null until the first successful load; a failed load leaves it null, so the next call tries
	/// again.
	/// </summary>
	private ITechnologyControlTypeConfig mTechnologyControlTypeConfig;

	protected TextAdapter TextAdapter { get; }

	/// <summary>
	/// The adapter is required; every member reads session, screen and fields through it.
	/// </summary>
	public TextAutopilotInfoProvider(TextAdapter textAdapter)
	{
		if (textAdapter == null) throw new ArgumentNullException(nameof(textAdapter));

		TextAdapter = textAdapter;
	}

	public ApplicationModel GetApplicationModel(int lastCompellingEventTimeout, int maxIdleTimeout, DateTime? lastAutomationEvent = null)
	{
		const string METHOD_NAME = "TextAutopilotInfoProvider.GetApplicationModel";

		var stopwatch = System.Diagnostics.Stopwatch.StartNew();

		// The boolean result is not used; the connection and screen checks below decide whether
		// building goes on.
		WaitForVisibility();

		var nativeScreen = TextAdapter.Session?.Screen;

		// With a null session this comparison is false, so a missing session is not rejected here
		// but by the null screen check that follows.
		if (TextAdapter.Session?.Connected == false)
		{
			throw new ApplicationException($"{METHOD_NAME}: Failed to get application model, text adapter session is not connected");
		}

		if (nativeScreen == null || nativeScreen.Text == null)
		{
			throw new ApplicationException($"{METHOD_NAME}: Failed to get application model, text adapter screen or screen text is null");
		}

		// A zero-timeout probe comes first so the "waiting" trace is written only when a real wait
		// happens.
		if (nativeScreen.WaitForFirstScreenReady(0))
		{
			Diagnostic.TraceInfo(TraceCategory.TEXT, TextAdapter, null, $"{METHOD_NAME}: First screen ready");
		}
		else
		{
			Diagnostic.TraceInfo(TraceCategory.TEXT, TextAdapter, null, $"{METHOD_NAME}: Waiting for first screen to be ready");

			var firstScreenTimedOut = !nativeScreen.WaitForFirstScreenReady(5000);

			Diagnostic.TraceInfo(TraceCategory.TEXT, TextAdapter, null, firstScreenTimedOut ?
				$"{METHOD_NAME}: First screen ready: timed out after 5000ms, proceeding anyway" :
				$"{METHOD_NAME}: First screen ready");
		}

		// Same pattern as above: only a pending text change leads to the 5000ms wait, and a
		// timeout is only logged as a warning.
		if (!nativeScreen.WaitForTextChangeComplete(0))
		{
			Diagnostic.TraceInfo(TraceCategory.TEXT, TextAdapter, null, $"{METHOD_NAME}: Waiting for screen update to complete");

			var screenUpdateTimedOut = !nativeScreen.WaitForTextChangeComplete(5000);

			if (screenUpdateTimedOut)
			{
				Diagnostic.TraceWarning(TraceCategory.TEXT, TextAdapter, null,
					$"{METHOD_NAME}: Screen update timed out after 5000ms, proceeding anyway");
			}
		}

		Diagnostic.TraceInfo(TraceCategory.TEXT, TextAdapter, null, $"{METHOD_NAME}: Building application model");

		var applicationModel = new ApplicationModel
		{
			ApplicationName = TextAdapter.FriendlyName,
			Technology = "Text"
		};

		var windowHandle = TextAdapter.Session?.Hwnd ?? IntPtr.Zero;
		var sessionRows = TextAdapter.Session?.Rows ?? 0;
		var sessionColumns = TextAdapter.Session?.Columns ?? 0;

		if (TextAdapter.Session == null)
		{
			Diagnostic.TraceError(TraceCategory.TEXT, TextAdapter, null, $"{METHOD_NAME}: Session is null - screen rows and columns will be reported as zero");
		}

		var screenText = TextAdapter.Text ?? string.Empty;
		// A blank or missing screen name falls back to "Screen", the same default
		// GetControlContainerName uses.
		var screenName = TextAdapter.CurrentScreen?.Name;

		if (string.IsNullOrWhiteSpace(screenName))
		{
			screenName = "Screen";
		}

		// The screen takes reference id 1, so fields get reference ids 2..n+1 while their "Id"
		// metadata is 1..n, the ids accepted by GetTargetById.
		var screenModel = new ControlModel
		{
			ElementReferenceId = 1,
			ControlId = screenName,
			ControlType = typeof(Screen).FullName
		};

		screenModel.Metadata["Name"] = screenName;
		screenModel.Metadata["WindowHandle"] = windowHandle;
		screenModel.Metadata["Depth"] = 0;
		screenModel.Metadata["Text"] = screenText;
		screenModel.Metadata["TopLevelReferenceId"] = screenModel.ElementReferenceId;
		screenModel.Metadata["Id"] = "0";
		screenModel.Metadata["Rows"] = sessionRows;
		screenModel.Metadata["Columns"] = sessionColumns;

		// Counts fields from 1; after the loop, fieldIndex - 1 is the number of fields added.
		var fieldIndex = 1;

		foreach (RaltaRix.Adapters.Text.NativeClasses.NativeField nativeField in TextAdapter.Fields)
		{
			var fieldId = $"Field_{nativeField.Position}";

			var fieldModel = new ControlModel
			{
				ElementReferenceId = fieldIndex + 1,
				ControlId = fieldId,
				ControlType = typeof(Field).FullName
			};

			fieldModel.Metadata["Position"] = nativeField.Position;
			fieldModel.Metadata["Length"] = nativeField.Length;
			fieldModel.Metadata["Name"] = fieldId;
			fieldModel.Metadata["WindowHandle"] = windowHandle;
			fieldModel.Metadata["TopLevelReferenceId"] = screenModel.ElementReferenceId;
			fieldModel.Metadata["Depth"] = 1;
			fieldModel.Metadata["Id"] = $"{fieldIndex}";
			fieldModel.Metadata["Protected"] = nativeField.Protected;
			fieldModel.Metadata["FieldType"] = nativeField.FieldType.ToString();

			// Field positions are 1-based offsets into the row-major screen text. For example,
			// with 80 columns, position 161 gives offset 160, so Row 3 and Column 1. Row and
			// Column are left out when the column count is zero or the position is not positive.
			var zeroBasedPosition = nativeField.Position - 1;

			if (sessionColumns > 0 && nativeField.Position > 0)
			{
				fieldModel.Metadata["Row"] = (zeroBasedPosition / sessionColumns) + 1;
				fieldModel.Metadata["Column"] = (zeroBasedPosition % sessionColumns) + 1;
			}

			var start = zeroBasedPosition;
			var len = nativeField.Length;

			// Text is set only when the whole field fits inside the screen text; with 1920
			// characters, position 1915 and length 10 give 1914 + 10 = 1924, so no Text is stored.
			if (start >= 0 && len > 0 && start + len <= screenText.Length)
			{
				fieldModel.Metadata["Text"] = screenText.Substring(start, len);
			}

			screenModel.ChildControls.Add(fieldModel);

			fieldIndex++;
		}

		applicationModel.TopLevelContainers.Add(screenModel);

		Diagnostic.TraceInfo(TraceCategory.TEXT, TextAdapter, null, $"{METHOD_NAME}: Application model complete. " +
			$"Fields: {fieldIndex - 1}. Elapsed: {stopwatch.ElapsedMilliseconds}ms");

		return applicationModel;
	}

	/// <summary>
	/// With event monitoring on, the running state is returned at once. Otherwise this polls every
	/// 200ms until the session is connected, has screen text and a non-zero window handle, for up
	/// to StartTimeout ms (10000 when that is not positive), and returns false on timeout.
	/// </summary>
	public bool WaitForVisibility()
	{
		if (TextAdapter == null) return false;

		if (TextAdapter.MonitorEventsMode != MonitorEventsMode.None)
		{
			return TextAdapter.IsRunning;
		}

		var timeoutMs = TextAdapter.StartTimeout;
		if (timeoutMs <= 0) timeoutMs = 10000;

		var start = System.Diagnostics.Stopwatch.StartNew();

		while (start.ElapsedMilliseconds < timeoutMs)
		{
			var session = TextAdapter.Session;

			if (session != null && session.Connected)
			{
				if (session.Screen?.Text != null && session.Hwnd != IntPtr.Zero)
				{
					return true;
				}
			}

			System.Threading.Thread.Sleep(200);
		}

		return false;
	}

	/// <summary>
	/// The configuration service is looked up through the adapter's site; if either is missing, or
	/// the load fails, null is returned.
	/// </summary>
	public ITechnologyControlTypeConfig GetControlTypeConfig()
	{
		if (mTechnologyControlTypeConfig == null)
		{
			var configurationService = TextAdapter?.Site?.GetService(typeof(IConfigurationService)) as IConfigurationService;

			mTechnologyControlTypeConfig = configurationService != null && configurationService.Load(
				out Torrovio.RaltaRix.Models.ControlTypes.TextTechnologyControlTypeConfig loadedConfig) ? loadedConfig : null;
		}

		return mTechnologyControlTypeConfig;
	}

	public bool TryHighlightElement(string idString, string highlightJson)
	{
		return false;
	}

	public bool TryUnHighlightElement(string idString)
	{
		return false;
	}

	/// <summary>
	/// The ids are those of the application model: "0" is the screen, n is the n-th field. The
	/// target of a field starts at the field, so position 1 of a control on it is the field's first
	/// character.
	/// </summary>
	public ITargetBase GetTargetById(string idString)
	{
		var nativeScreen = TextAdapter.Session?.Screen;
		// Non-numeric or negative ids, or a missing screen, give null; id 0 targets the whole
		// screen from offset 0.
		if (nativeScreen == null || !int.TryParse(idString, out var searchIndex) || searchIndex < 0)
		{
			return null;
		}

		if (searchIndex == 0)
		{
			return TextAdapter.CreateTextTarget(nativeScreen, 0, TextAdapter.CurrentScreen);
		}

		var fieldIndex = 1;
		foreach (RaltaRix.Adapters.Text.NativeClasses.NativeField nativeField in TextAdapter.Fields)
		{
			// The post-increment compares before advancing, so the first field matches id 1; the
			// target offset is the zero-based Position - 1.
			if (fieldIndex++ == searchIndex)
			{
				return TextAdapter.CreateTextTarget(nativeScreen, nativeField.Position - 1, TextAdapter.CurrentScreen);
			}
		}

		return null;
	}

	public bool GetControlBoundingRectangle(string idString, out System.Drawing.Rectangle boundingRectangle)
	{
		boundingRectangle = System.Drawing.Rectangle.Empty;

		if (string.IsNullOrWhiteSpace(idString))
		{
			return false;
		}

		// The screen id succeeds but leaves the rectangle empty.
		if (idString == "0")
		{
			return true;
		}

		// Ids start at 1 here because "0" is handled above; anything unparsable or below 1 fails.
		if (!int.TryParse(idString, out var searchIndex) || searchIndex < 1)
		{
			return false;
		}

		var fieldIndex = 1;
		RaltaRix.Adapters.Text.NativeClasses.NativeField targetField = null;

		foreach (RaltaRix.Adapters.Text.NativeClasses.NativeField nativeField in TextAdapter.Fields)
		{
			if (fieldIndex == searchIndex)
			{
				targetField = nativeField;
				break;
			}

			fieldIndex++;
		}

		if (targetField == null)
			return false;

		// The session is checked only after a field is found, because its rows, columns and window
		// handle are needed only for geometry.
		if (TextAdapter.Session == null)
		{
			Diagnostic.TraceError(TraceCategory.TEXT, TextAdapter, null, $"{CLASS_NAME}.GetControlBoundingRectangle: Session is null - bounding rectangle values will be invalid");
			return false;
		}

		var sessionRows = TextAdapter.Session.Rows;
		var sessionCols = TextAdapter.Session.Columns;
		var sessionHwnd = TextAdapter.Session.Hwnd;
		var screenText = TextAdapter.Text ?? string.Empty;

		// The 1-based position and length are passed unchanged; the helper turns them into a
		// rectangle within the session window.
		return RaltaRix.Adapters.Text.TextBoundingRectangleHelper.GetControlBoundingRectangle(
			sessionHwnd, sessionRows, sessionCols, screenText, targetField.Position, targetField.Length, out boundingRectangle);
	}

	public Dictionary<string, object> GetCandidateElementMetadata()
	{
		return null;
	}

	/// <summary>
	/// The current screen name wins; next comes a "ContainerName" metadata entry, then the default
	/// "Screen".
	/// </summary>
	public string GetControlContainerName(ControlModel controlModel)
	{
		if (controlModel == null)
		{
			throw new ArgumentNullException(nameof(controlModel));
		}

		var containerName = TextAdapter.CurrentScreen?.Name;

		if (string.IsNullOrWhiteSpace(containerName) && controlModel.Metadata.TryGetValue("ContainerName", out var containerNameObj))
		{
			containerName = containerNameObj as string;
		}

		if (!string.IsNullOrWhiteSpace(containerName))
		{
			return containerName;
		}

		return "Screen";
	}

	private void LogApplicationModelHierarchy(ApplicationModel applicationModel)
	{
		if (applicationModel == null) return;

		// Serializes the whole model, field text included, and writes it at verbose level.
		var json = Newtonsoft.Json.JsonConvert.SerializeObject(applicationModel, Newtonsoft.Json.Formatting.Indented);

		Diagnostic.TraceVerbose(TraceCategory.TEXT, TextAdapter, null, $"{CLASS_NAME}.{nameof(LogApplicationModelHierarchy)}: {json}");
	}
}
