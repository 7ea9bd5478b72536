/*
 * Supplies the fixed list of component types Autopilot can drive, each paired with the task type
 * it maps to.
 */
using System.Collections.Generic;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Autopilot.Design.Services
{
    [Service(typeof(IAutopilotEnabledTypeLoaderService), ServiceType = ServiceType.Singleton)]
    public class AutopilotEnabledTypeLoaderService : IAutopilotEnabledTypeLoaderService
    {
        /// <summary>
        /// Static and built once; GetModel returns this same single-entry array on every call.
        /// </summary>
        private static readonly IReadOnlyList<AutopilotEnabledTypeInfo> mEnabledTypes = new[]
        {
            // Agent component(s)
            new AutopilotEnabledTypeInfo("RaltaRix.Office.Excel.ExcelConnector", ComponentTaskType.ExcelConnector),
        };

        public IReadOnlyList<AutopilotEnabledTypeInfo> GetModel()
        {
            return mEnabledTypes;
        }
    }
}
