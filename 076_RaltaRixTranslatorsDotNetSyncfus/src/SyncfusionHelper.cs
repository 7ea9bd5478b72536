/*
 * Finds the grid assembly among those already loaded in the current AppDomain and resolves two
 * grid types from it by name, caching each once found. IsGridControlBase uses the cached base type
 * for an instance-of check, and GridModel hands the model type to callers. Nothing is cached while
 * the assembly is absent or a type is missing, so later calls search again.
 */
using System;
using System.Windows.Forms;
using Torrovio.Interop;
using Translators.DotNet.Common;
using System.Reflection;

namespace RaltaRix.Translators.DotNet.Syncfusion
{
	using TraceLevel = Torrovio.Interop.TraceLevel;
	public class SyncfusionHelper
	{
		private const string GRID_DLL = "Syncfusion.Grid.Windows";
		private const string GRID_CONTROL_BASE = "Syncfusion.Windows.Forms.Grid.GridControlBase";
        private const string GRID_MODEL = "Syncfusion.Windows.Forms.Grid.GridModel";


		/// <summary>
		/// Both fields stay null until resolution succeeds and are never refreshed afterwards.
		/// </summary>
		private Type tGridControlBase;
		private Type tGridModel;
		public bool IsGridControlBase(Object o)
		{
			if (tGridControlBase == null) {

				Assembly asm = FindSyncfusionDll(GRID_DLL);

				if (asm == null) {
					ScoutInterop.Trace(TraceSource.External, TraceLevel.Info, "SyncfusionHelper.IsGridControlBase: Assembly: {0} is not loaded. Not checking it for Object: {1}", GRID_DLL, o.GetType().ToString());
					return false;
				} else {
					tGridControlBase = asm.GetType(GRID_CONTROL_BASE);

					if (tGridControlBase == null) {
						ScoutInterop.Trace(TraceSource.External, TraceLevel.Warning, "SyncfusionHelper.IsGridControlBase: Failed to find Type: {0} in Assembly: {1}, for Object: {2}", GRID_CONTROL_BASE, asm.ToString(), o.GetType().ToString());
						return false;
					}
				}
			}

			// IsInstanceOfType also accepts subclasses of the base type.
			return tGridControlBase.IsInstanceOfType(o);
		}

		private Assembly FindSyncfusionDll(string name)
		{
			// Only already-loaded assemblies are searched, with nothing loaded from disk, and the
			// simple name is compared ignoring case.
			Assembly[] asmlies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly asm in asmlies) {
				if (asm.GetName().Name.Equals(name, StringComparison.OrdinalIgnoreCase)) {
					return asm;
				}
			}

			return null;
		}

        public Type GridModel
        {
            get
            {
                if (tGridModel == null)
                {
                    Assembly asm = FindSyncfusionDll(GRID_DLL);

                    if (asm == null) {
                        // Yields null rather than throwing while the assembly is not loaded.
                        return null;
                    }
                    else
                    {
                        tGridModel = asm.GetType(GRID_MODEL);
                    }
                }

                return tGridModel;
            }
        }
	}
}
