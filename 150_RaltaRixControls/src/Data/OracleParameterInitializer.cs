/*
 * Registers, at most once per process, a type description provider for OracleParameter, so
 * designers see its Value property through a text-editable descriptor. A lock and a flag guard the
 * registration, and a failure is traced rather than thrown to the caller.
 */
using Oracle.ManagedDataAccess.Client;
using RaltaRix.Diagnostics;
using System;
using System.ComponentModel;

namespace RaltaRix.Controls.Data
{
	/// Configures a TypeDescriptionProvider for OracleParameter instances to mark the Value property as editable.
	/// This is required to support using the co-design interface for developers to manipulate
	/// OracleParameters in both SmartScript and Expressions
	/// - Tested against driver version 23.6.0.0
	/// see: https://github.com/oracle/dotnet-db-samples/issues/225
	internal static class OracleParameterInitializer
	{
		private static bool mInitializeAttempted = false;
		private static readonly object mLock = new object();
		internal static void Initialize()
		{
			// Fast path without the lock once any attempt has been made, including a failed one.
			if (mInitializeAttempted)
				return;

			// Double-locking pattern for thread-safety
			lock (mLock)
			{
				if (mInitializeAttempted)
					return;

				// The flag is set before the attempt, so a failed registration is never retried.
				mInitializeAttempted = true;
				try
				{
					// The provider is registered against the OracleParameter type, so every later
					// descriptor lookup for that type in the process goes through it.
					TypeDescriptor.AddProvider(new OracleParameterTypeDescriptionProvider(), typeof(OracleParameter));
					Diagnostic.TraceInfo(TraceCategory.RUNTIME, "OracleParameterTypeDescriptionProvider successfully added. The OracleParameter Value property is now editable.");
				}
				catch (Exception ex)
				{
					Diagnostic.TraceError(TraceCategory.RUNTIME, "Failed to add the OracleParameterTypeDescriptionProvider. The OracleParameter Value property will not be editable");
					Diagnostic.PublishException(TraceCategory.RUNTIME, ex);
				}
			}
		}
	}
}
