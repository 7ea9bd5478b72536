/*
 * Small reflection helpers that read a parameter's display name, direction and underlying type,
 * treating DynamicParameterInfo aliases and extension-method receivers specially.
 */
using System;
using System.Reflection;

using RaltaRix.DynamicMembers;
using RaltaRix.DynamicMembers.Extensions;

namespace RaltaRix.Utils {
	public static class ParamInfoHelper {

		public static string GetName(ParameterInfo paramInfo) {
			if (paramInfo is DynamicParameterInfo)
				return ((DynamicParameterInfo)paramInfo).AliasName;
			else
				return paramInfo.Name;
		}

		/// <summary>
		/// Readable means a value comes back to the caller: an out int and a ref int (type
		/// Int32&amp;) both qualify, a plain int does not.
		/// </summary>
		public static bool CanRead(ParameterInfo paramInfo) {
			if (paramInfo.IsOut) {
				return true;
			}
			if (paramInfo.ParameterType != null && paramInfo.ParameterType.IsByRef) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// An out parameter is not writable unless it is also marked In; everything else, ref
		/// included, is writable.
		/// </summary>
		public static bool CanWrite(ParameterInfo paramInfo) {
			if (paramInfo.IsIn) {
				return true;
			}
			if (paramInfo.IsOut) {
				return false;
			}
			return true;
		}

		public static bool IsThis(ParameterInfo paramInfo) {
			if (paramInfo == null) {
				throw new ArgumentNullException("paramInfo");
			}
			if (paramInfo.Member == null) {
				return false;
			}
			if (!paramInfo.Member.IsExtension()) {
				return false;
			}
			// The receiver of an extension method is its first parameter, position 0.
			return (paramInfo.Position == 0);
		}

		public static Type GetFundamentalType(ParameterInfo paramInfo) {
			if (paramInfo == null) {
				throw new ArgumentNullException("paramInfo");
			}
			if (ParamInfoHelper.IsByRefParameter(paramInfo)) {
				// Strips the by-ref marker, so Int32& yields Int32.
				return paramInfo.ParameterType.GetElementType();
			} else {
				return paramInfo.ParameterType;
			}
		}

		/// <summary>
		/// A by ref paramater is when return assignment is made to the instance used
		/// </summary>
		public static bool IsByRefParameter(ParameterInfo paramInfo) {
			if (paramInfo.ParameterType.IsByRef && paramInfo.ParameterType.Name.EndsWith("&")) {
				return true;
			}
			else {
				return false;
			}
		}
	}
}
