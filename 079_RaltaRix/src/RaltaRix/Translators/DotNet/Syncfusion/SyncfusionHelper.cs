/*
 * Lets the grid translator recognise grid types without a compile-time reference to the grid
 * library. It finds the grid assembly among those already loaded in the current AppDomain by
 * simple name, then resolves the grid base and model types from it by full name. Each type is
 * cached in a field after its first successful lookup, so later checks skip the assembly scan,
 * while a failed lookup is retried on the next call.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing.Imaging;
using Translators.DotNet.Common;
using Torrovio.Interop;

namespace RaltaRix.Translators.DotNet.Syncfusion
{
	public class SyncfusionHelper
	{
		private const string GRID_DLL = "Syncfusion.Grid.Windows";
		private const string GRID_CONTROL_BASE = "Syncfusion.Windows.Forms.Grid.GridControlBase";
		private const string GRID_MODEL = "Syncfusion.Windows.Forms.Grid.GridModel";
		private Type tGridControlBase;
		private Type tGridModel;

		/// <summary>
		/// On the failure paths o.GetType() is traced, so a null o would throw there; the
		/// translator's Supports rejects null before calling. Once the type is cached, the check is
		/// a plain IsInstanceOfType, which accepts subclasses.
		/// </summary>
		public bool IsGridControlBase(object o)
		{
			if (tGridControlBase == null)
			{
				Assembly a = FindSyncfusionDll(GRID_DLL);
				if (a == null)
				{
					ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Verbose, "SyncfusionHelper.IsGridControlBase: Assembly: {0} is not loaded. Not checking it for Object: {1}", GRID_DLL, o.GetType().ToString());
					return false;
				}
				tGridControlBase = a.GetType(GRID_CONTROL_BASE);
				if (tGridControlBase == null)
				{
					ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Warning, "SyncfusionHelper.IsGridControlBase: Failed to find Type: {0} in Assembly: {1}, for Object: {2}", GRID_CONTROL_BASE, a.ToString(), o.GetType().ToString());
					return false;
				}
			}
			
			return tGridControlBase.IsInstanceOfType(o);
		}

		/// <summary>
		/// Compares simple assembly names ignoring case and returns the first match; it only
		/// inspects loaded assemblies and never loads one itself.
		/// </summary>
		Assembly FindSyncfusionDll(string name)
		{
			Assembly[] asm = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly item in asm) 
			{
				if (item.GetName().Name.Equals(name, StringComparison.OrdinalIgnoreCase))
					return item;
			}
			return null;
		}

		/// <summary>
		/// Returns null while the grid assembly is not loaded or lacks the model type; the grid
		/// translator passes this value straight into its Model property lookups.
		/// </summary>
		public Type GridModel
		{
			get
			{
				if (tGridModel == null)
				{
					Assembly a = FindSyncfusionDll(GRID_DLL);
					if (a == null)
						return null;
					tGridModel = a.GetType(GRID_MODEL);
				}
				
				return tGridModel;
			}
		}
	}
}
