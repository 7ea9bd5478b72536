/*
 * Saves every project item through the designer index service while a "Processing" indicator is
 * shown, then reports success or failure from the service's boolean result.
 */
using Torrovio.Studio.Shared;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Capabilities.Save.SaveAll;
    
    [Service(typeof(ISaveAllCapability))]
    public class SaveAllCapability : BaseCapability, ISaveAllCapability
    {
        private readonly IDesignerIndexService mDesignerIndexService;
        public SaveAllCapability(IDIProvider diProvider, IDesignerIndexService designerIndexService) : base(diProvider)
        {
            mDesignerIndexService = designerIndexService;
        }

        public override void Execute()
        {
            // The finally block clears the indicator even if saving throws, so the indicator never
            // outlives this call.
            try
            {
                AutopilotController.ShowIndicator("Processing");
                SaveAll();
            }
            finally
            {
                AutopilotController.ClearIndicator();
            }
        }

        private void SaveAll()
        {
            // A false result only produces a failure message; nothing throws or retries.
            if (mDesignerIndexService.SaveAllDesigners())
            {
                AutopilotController.AddResponse("All project items have been saved successfully.");
            }
            else
            {
                AutopilotController.AddResponse("Failed to save all project items. Please check the logs for more details.");
            }
        }
    }
