/*
 * Finds a node by CompId in a ControlModel tree, checking the given node first and then every
 * descendant reached through ChildControlModels.
 */
using System;
using System.Linq;
using Torrovio.Applications.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Applications.Design.Services
{
    [Service(typeof(IControlModelService), ServiceType = ServiceType.Global, SupportedContainers = SupportedContainers.Designer)]
    public class ControlModelService : IControlModelService
    {
        #region Public Methods .............................

        public ControlModel GetControlModel(ControlModel parentControlModel, string compId)
        {
            if (parentControlModel == null)
            {
                throw new ArgumentNullException(nameof(parentControlModel));
            }

            if (string.IsNullOrWhiteSpace(compId))
            {
                throw new ArgumentNullException(nameof(compId));
            }

            if (parentControlModel.CompId == compId)
            {
                return parentControlModel;
            }

            // Comparison is exact, case-sensitive string equality; FirstOrDefault returns the
            // first match in the flattened order, or null when no node has that id.
            return parentControlModel.ChildControlModels.Flatten(controlModel => controlModel.ChildControlModels).FirstOrDefault(item => item.CompId == compId);
        }

        #endregion
    }
}
