/*
 * Saves an open designer on Autopilot's behalf and reports the outcome as chat responses.
 * SaveDesigner requires both an id and a display name and skips designers that are not open.
 * Otherwise it asks the designer index service to save and tells the user whether that succeeded.
 */
using System;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;

namespace Torrovio.Autopilot.Design.Services
{
    [Service(typeof(IAutopilotDesignerHelper), ServiceType = ServiceType.Cached)]
    public class AutopilotDesignerHelper : IAutopilotDesignerHelper
    {
        #region Private members

        private readonly IAutopilotController mAutopilotController;
        private readonly IDesignerIndexService mDesignerIndexService;

        #endregion

        #region Constructor(s)

        public AutopilotDesignerHelper(IAutopilotController autopilotController, IDesignerIndexService designerIndexService)
        {
            mAutopilotController = autopilotController;
            mDesignerIndexService = designerIndexService;
        }

        #endregion

        #region IAutopilotDesignerHelper implementation

        public void SaveDesigner(string id, string name)
        {
            // A null or an empty id or name throws ArgumentNullException; the name is used only in
            // the messages.
            if (string.IsNullOrEmpty(id))
                throw new ArgumentNullException(nameof(id));
            
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            // Check if the designer is currently open
            if (!mDesignerIndexService.IsDesignerOpen(id))
            {
                mAutopilotController.AddResponse($"Project item: {name} was not open. Nothing to save.");
                return;
            }

            // Nothing is returned or thrown on failure; the outcome reaches the user only through
            // the chat message.
            if (mDesignerIndexService.SaveDesigner(id))
            {
                mAutopilotController.AddResponse($"The project item '{name}' has been saved successfully.");
            }
            else
            {
                mAutopilotController.AddResponse($"Failed to save the project item '{name}'. Please check the logs for more details.");
            }
        }

        #endregion
    }
}
