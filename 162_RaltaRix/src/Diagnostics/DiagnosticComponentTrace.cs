using System.ComponentModel;
using System.Diagnostics;
using RaltaRix.Design;

namespace RaltaRix.Diagnostics
{
	// Traces that name the design component and the component they concern; the names head the message.
	public static partial class Diagnostic
	{
		public static void Trace(TraceLevel msgType, string category, IDesignComponent designComponent, IComponent component, string message)
		{
			PublishInternalMessage(PublishSource.Trace, msgType, category, GetComponentName(designComponent), GetComponentName(component), message, " ", " ");
		}

		public static void Trace(TraceLevel msgType, string category, IDesignComponent designComponent, string message)
		{
			Trace(msgType, category, designComponent, null, message);
		}

		public static void TraceError(string category, IDesignComponent designComponent, IComponent component, string message)
		{
			Trace(TraceLevel.Error, category, designComponent, component, message);
		}

		public static void TraceError(string category, IDesignComponent designComponent, IComponent component, string format, params object[] args)
		{
			Trace(TraceLevel.Error, category, designComponent, component, string.Format(format, args));
		}

		public static void TraceError(string category, IDesignComponent designComponent, string message)
		{
			Trace(TraceLevel.Error, category, designComponent, null, message);
		}

		public static void TraceError(string category, IComponent component, string message)
		{
			Trace(TraceLevel.Error, category, null, component, message);
		}

		public static void TraceError(string category, string format, params object[] args)
		{
			Trace(TraceLevel.Error, category, string.Format(format, args));
		}

		public static void TraceWarning(string category, IDesignComponent designComponent, IComponent component, string message)
		{
			Trace(TraceLevel.Warning, category, designComponent, component, message);
		}

		public static void TraceWarning(string category, IDesignComponent designComponent, IComponent component, string format, params object[] args)
		{
			Trace(TraceLevel.Warning, category, designComponent, component, string.Format(format, args));
		}

		public static void TraceWarning(string category, IDesignComponent designComponent, string message)
		{
			Trace(TraceLevel.Warning, category, designComponent, null, message);
		}

		public static void TraceWarning(string category, IComponent component, string message)
		{
			Trace(TraceLevel.Warning, category, null, component, message);
		}

		public static void TraceWarning(string category, string format, params object[] args)
		{
			Trace(TraceLevel.Warning, category, string.Format(format, args));
		}

		public static void TraceInfo(string category, IDesignComponent designComponent, IComponent component, string message)
		{
			Trace(TraceLevel.Info, category, designComponent, component, message);
		}

		public static void TraceInfo(string category, IDesignComponent designComponent, IComponent component, string format, params object[] args)
		{
			Trace(TraceLevel.Info, category, designComponent, component, string.Format(format, args));
		}

		public static void TraceInfo(string category, IDesignComponent designComponent, string message)
		{
			Trace(TraceLevel.Info, category, designComponent, null, message);
		}

		public static void TraceInfo(string category, IComponent component, string message)
		{
			Trace(TraceLevel.Info, category, null, component, message);
		}

		public static void TraceInfo(string category, string format, params object[] args)
		{
			Trace(TraceLevel.Info, category, string.Format(format, args));
		}

		public static void TraceVerbose(string category, IDesignComponent designComponent, IComponent component, string message)
		{
			Trace(TraceLevel.Verbose, category, designComponent, component, message);
		}

		public static void TraceVerbose(string category, IDesignComponent designComponent, IComponent component, string format, params object[] args)
		{
			Trace(TraceLevel.Verbose, category, designComponent, component, string.Format(format, args));
		}

		public static void TraceVerbose(string category, IDesignComponent designComponent, string message)
		{
			Trace(TraceLevel.Verbose, category, designComponent, null, message);
		}

		public static void TraceVerbose(string category, IComponent component, string message)
		{
			Trace(TraceLevel.Verbose, category, null, component, message);
		}

		public static void TraceVerbose(string category, string format, params object[] args)
		{
			Trace(TraceLevel.Verbose, category, string.Format(format, args));
		}
	}
}
