using Torrovio.Xray;
using Torrovio.Xray.Common;
using Torrovio.Xray.MessageService;
using System.Collections.Generic;

namespace Torrovio.Xray
{
    /// <summary>
    /// An interface for leasing xray applications to the xray operations instance.
    /// </summary>
    public interface IXrayApplicationProvider
    {
        /// <summary>
        /// Gets the xray applications.
        /// </summary>
        ICollection<IXrayApplication> GetXrayApplications(bool includeChildApps);

        /// <summary>
        /// An xray application has been created.
        /// </summary>
        event GeneralTargetEventHandler ApplicationCreated;

        /// <summary>
        /// An xray application has been destroyed.
        /// </summary>
        event GeneralTargetEventHandler ApplicationDestroyed;
    }
}
