using System.ComponentModel;
using System.Drawing;
using RaltaRix.Automation;


using RaltaRix.Extensions;

using Torrovio.RaltaRix;


using Northwoods.Go;

namespace RaltaRix.Automation.Design
{
    /// <summary>
    /// Provides methods and expectations for classes that are passed into subscribers by the automation
    /// engine.
    /// </summary>
    public interface IAutomationLink : IComponent
    {
        /// <summary>
        /// Returns true if the link has a breakpoint.
        /// </summary>
        /// <returns></returns>
        bool HasBreakpoint();

        /// <summary>
        /// Sets the end point style based on the supplied argument.
        /// </summary>
        /// <param name="style"></param>
        void SetBreakpointStyle(BreakpointStyle style);

        /// <summary>
        /// Returns the origin block for this link.
        /// </summary>
        IConnectionBlock FromBlock { get; }

        /// <summary>
        /// Returns the destination block for this link.
        /// </summary>
        IConnectionBlock ToBlock { get; }

        /// <summary>
        /// Gets and sets the origin port.
        /// </summary>
        IConnectionPort FromConnectionPort { get; }

        /// <summary>
        /// Gets and sets destination port.
        /// </summary>
        IConnectionPort ToConnectionPort { get; }

        /// <summary>
        /// Gets and sets the LinkPartId reference.
        /// </summary>
        int LinkPartId { get; }

        /// <summary>
        /// Gets and sets whether this is an execution style link.
        /// </summary>
        bool IsExecutionLink { get; }

        /// <summary>
        /// Gets and sets whether this is a decision logic link.
        /// </summary>
        bool IsDecisionLink { get; }

        /// <summary>
        /// Gets and sets whether this is a data style link.
        /// </summary>
        bool IsDataLink { get; }

        /// <summary>
        /// Gets and sets the link points.
        /// </summary>
        PointF[] LinkPoints { get; }

        /// <summary>
        /// Sets the points in the points array.
        /// </summary>
        /// <param name="points"></param>
        void SetPoints(PointF[] points);

        /// <summary>
        /// When true, the link is for asynchronous execution.
        /// </summary>
        bool Asynchronous { get; set; }
    }
}
