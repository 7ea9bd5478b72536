/*
 * Gives the COM wrapper classes reflection helpers that read and write properties and call methods
 * on a wrapped object. Each helper retries when a call fails with an InvalidCastException whose
 * message contains RPC_E_WRONG_THREAD. It looks up the member on the object's runtime type and
 * tries up to RetryCount times, sleeping RetryTimeout milliseconds after each retried failure. It
 * returns false when the member is missing or a different exception occurs, so the caller can fall
 * back to its own direct call. After every try has failed, one last attempt runs outside any try
 * block, so its exception reaches the caller.
 */
using RaltaRix.Diagnostics;
using Torrovio.RaltaRix;
using System;
using System.Linq;
using RaltaRix.Adapters.Windows;

namespace RaltaRix.Adapters.Web.Wrappers
{
	public class BaseWrapper
	{
		/// <summary>
		/// Milliseconds slept after each retried failure; with RetryCount 5, a call that keeps
		/// failing waits 5 × 125 = 625 ms before its final unguarded attempt.
		/// </summary>
		protected const int RetryTimeout = 125;
		protected const int RetryCount = 5;
		/// <summary>
		/// The arguments are the 1-based try number, RetryCount, RetryTimeout and the exception
		/// message, so the first failure logs "Try 1 of 5. Sleeping 125 milliseconds".
		/// </summary>
		protected const string RetryLogMessage = "InvalidCastException occurred. Try {0} of {1}. Sleeping {2} milliseconds. Ex:{3}";
		/// <summary>
		/// Reflection wraps exceptions thrown by the invoked member in TargetInvocationException,
		/// so one level is unwrapped before the test; deeper nesting is not examined.
		/// </summary>
		protected static bool IsIgnoreableException(Exception ex)
		{
			if ((ex is System.Reflection.TargetInvocationException) && (null != ex.InnerException))
			{
				ex = ex.InnerException;
			}
			if ((ex is System.InvalidCastException) && ex.Message.Contains("RPC_E_WRONG_THREAD"))
			{
				return true;
			}
			return false;
		}
		protected static void LogAndSleep(int count, Exception ex)
		{
			Diagnostic.TraceVerbose(RaltaRix.Diagnostics.TraceCategory.WEB, string.Format(RetryLogMessage, count + 1, RetryCount, RetryTimeout, ex.Message));
			System.Threading.Thread.Sleep(RetryTimeout);
		}
		/// <summary>
		/// Returns false with value left at default when the property is absent or a non-retried
		/// exception is thrown. A failed cast of the result to PropertyType throws
		/// InvalidCastException without the RPC_E_WRONG_THREAD text, so it also ends here.
		/// </summary>
		protected static bool GetProperty<PropertyType>(object o, string propertyName, out PropertyType value)
		{
			value = default(PropertyType);
			
			var type = o.GetType();
			var property = type.GetProperty(propertyName);
			if (null == property)
			{
				Diagnostic.TraceWarning(RaltaRix.Diagnostics.TraceCategory.WEB, string.Format("BaseWrapper.GetProperty({0}) - PropertyInfo not found", propertyName));
				return false;
			}
			for (int i = 0; i < RetryCount; i++)
			{
				try
				{
					value = (PropertyType)property.GetValue(o, null);
					return true;
				}
				catch (Exception ex)
				{
					if (IsIgnoreableException(ex))
					{
						LogAndSleep(i, ex);
						continue;
					}
					Diagnostic.TraceWarning(RaltaRix.Diagnostics.TraceCategory.WEB, string.Format("BaseWrapper.GetProperty({0}) - Not an Ignoreable Exception. Trying mshtml call. Ex:{1}.", propertyName, ex.Message));
					return false;
				}
			}
			// Reached only when all RetryCount tries hit the retried exception; this sixth attempt
			// has no handler, so a further failure propagates to the caller.
			value = (PropertyType)property.GetValue(o, null);
			Diagnostic.TraceVerbose(RaltaRix.Diagnostics.TraceCategory.WEB, string.Format("BaseWrapper.GetProperty({0}) - Succeeded after retry loop.", propertyName));
			return true;
		}
		/// <summary>
		/// Same lookup, retry and final-attempt behaviour as GetProperty, with value passed to the
		/// setter unchanged.
		/// </summary>
		protected static bool SetProperty<PropertyType>(object o, string propertyName, PropertyType value)
		{
			var type = o.GetType();
			var property = type.GetProperty(propertyName);
			if (null == property)
			{
				Diagnostic.TraceWarning(RaltaRix.Diagnostics.TraceCategory.WEB, string.Format("BaseWrapper.SetProperty({0}) - PropertyInfo not found", propertyName));
				return false;
			}
			for (int i = 0; i < RetryCount; i++)
			{
				try
				{
					property.SetValue(o, value, null);
					return true;
				}
				catch (Exception ex)
				{
					if (IsIgnoreableException(ex))
					{
						LogAndSleep(i, ex);
						continue;
					}
					Diagnostic.TraceWarning(RaltaRix.Diagnostics.TraceCategory.WEB, string.Format("BaseWrapper.SetProperty({0}) - Not an Ignoreable Exception. Trying mshtml call. Ex:{1}.", propertyName, ex.Message));
					return false;
				}
			}
			property.SetValue(o, value, null);
			Diagnostic.TraceVerbose(RaltaRix.Diagnostics.TraceCategory.WEB, string.Format("BaseWrapper.SetProperty({0}) - Succeeded after retry loop.", propertyName));
			return true;
		}
		/// <summary>
		/// Public methods are looked up by name alone, so an overloaded name makes Type.GetMethod
		/// throw AmbiguousMatchException before any retry; parameters go to Invoke unchanged.
		/// </summary>
		protected static bool InvokeVoidMethod(object o, string methodName, params object[] parameters)
		{
			var type = o.GetType();
			var method = type.GetMethod(methodName);
			if (null == method)
			{
				Diagnostic.TraceWarning(RaltaRix.Diagnostics.TraceCategory.WEB, string.Format("BaseWrapper.InvokeVoidMethod({0}) - MethodInfo not found", methodName));
				return false;
			}
			for (int i = 0; i < RetryCount; i++)
			{
				try
				{
					method.Invoke(o, parameters);
					return true;
				}
				catch (Exception ex)
				{
					if (IsIgnoreableException(ex))
					{
						LogAndSleep(i, ex);
						continue;
					}
					Diagnostic.TraceWarning(RaltaRix.Diagnostics.TraceCategory.WEB, string.Format("BaseWrapper.InvokeVoidMethod({0}) - Not an Ignoreable Exception. Trying mshtml call. Ex:{1}.", methodName, ex.Message));
					return false;
				}
			}
			method.Invoke(o, parameters);
			Diagnostic.TraceVerbose(RaltaRix.Diagnostics.TraceCategory.WEB, string.Format("BaseWrapper.InvokeVoidMethod({0}) - Succeeded after retry loop.", methodName));
			return true;
		}
		/// <summary>
		/// Casts the invoked method's return value to ReturnType; result stays default whenever
		/// false is returned.
		/// </summary>
		protected static bool InvokeMethod<ReturnType>(object o, string methodName, out ReturnType result, params object[] parameters)
		{
			result = default(ReturnType);
			var type = o.GetType();
			var method = type.GetMethod(methodName);
			if (null == method)
			{
				Diagnostic.TraceWarning(RaltaRix.Diagnostics.TraceCategory.WEB, string.Format("BaseWrapper.InvokeMethod<ReturnType>({0}) - MethodInfo not found", methodName));
				return false;
			}
			for (int i = 0; i < RetryCount; i++)
			{
				try
				{
					result = (ReturnType)method.Invoke(o, parameters);
					return true;
				}
				catch (Exception ex)
				{
					if (IsIgnoreableException(ex))
					{
						LogAndSleep(i, ex);
						continue;
					}
					Diagnostic.TraceWarning(RaltaRix.Diagnostics.TraceCategory.WEB, string.Format("BaseWrapper.InvokeMethod<ReturnType>({0}) - Not an Ignoreable Exception. Trying mshtml call. Ex:{1}.", methodName, ex.Message));
					return false;
				}
			}
			result = (ReturnType)method.Invoke(o, parameters);
			Diagnostic.TraceVerbose(RaltaRix.Diagnostics.TraceCategory.WEB, string.Format("BaseWrapper.InvokeMethod<ReturnType>({0}) - Succeeded after retry loop.", methodName));
			return true;
		}
	}
}
