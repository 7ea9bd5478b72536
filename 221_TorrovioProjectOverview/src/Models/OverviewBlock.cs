/*
 * Wraps an OperationModel as a diagram shape with three ports. The constructor copies the model's
 * names into display properties and registers an input, an output and a bottom connector.
 * OnSizeChanged re-places those connectors whenever the shape is resized. Because OverviewPort
 * returns its fixed Offset as its position, links attach wherever OnSizeChanged last put each
 * port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Diagrams.Core;

namespace Torrovio.ProjectOverview.Models
{
    /// <summary>
    /// Class that represents a block in the automation structure.
    /// </summary>
    [DebuggerDisplay("{OperationModel}")]
    public class OverviewBlock : RadDiagramShape
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OverviewBlock"/> class.
        /// </summary>
        public OverviewBlock(OperationModel operationModel)
        {
            if (operationModel is null)
            {
                throw new ArgumentNullException(nameof(operationModel));
            }

            this.OperationModel = operationModel;
            Content = operationModel;
            this.InstanceName = operationModel.InstanceName;
            // Shows the serialized default values when any are set and otherwise falls back to the
            // instance name; for example, DefaultValues of "  " yields InstanceName.
            this.InstanceValue = string.IsNullOrWhiteSpace(operationModel.DefaultValues) ? operationModel.InstanceName : operationModel.DefaultValues;

            // OverviewLink picks connectors by these names, so they must stay equal to the
            // positions it assigns.
            this.InPort = new OverviewPort() { Name = "InPort" };
            this.OutPort = new OverviewPort() { Name = "OutPort" };
            this.BottomPort = new OverviewPort() { Name = "BottomPort" };
            Connectors.Add(InPort);
            Connectors.Add(OutPort);
            Connectors.Add(BottomPort);
        }

        /// <summary>
        /// Gets or sets the instance name.
        /// </summary>
        public string InstanceName { get; set; }

        /// <summary>
        /// Gets or sets the static value stored.
        /// </summary>
        public string InstanceValue { get; set; }

        /// <summary>
        /// Gets the backing <see cref="OperationModel"/> of this block.
        /// </summary>
        public OperationModel OperationModel { get; set; }

        public List<FittingModel> Fittings { get; set; } = [];

        /// <summary>
        /// Gets the InPort.
        /// </summary>
        public IConnector InPort { get; }

        /// <summary>
        /// Gets the OutPort.
        /// </summary>
        public IConnector OutPort { get; }

        /// <summary>
        /// Gets the BottomPort.
        /// </summary>
        public IConnector BottomPort { get; }

        /// <inheritdoc />
        [ExcludeFromCodeCoverage]
        //Reposition all ports on size change
        protected override void OnSizeChanged(Size newSize, Size oldSize)
        {
            // InPort sits on the left edge and OutPort on the right edge, both 25 units down;
            // BottomPort is centred on the bottom edge, so a 200 by 60 shape puts it at (100, 60).
            InPort.Offset = new Point(0, 25);
            OutPort.Offset = new Point(newSize.Width, 25);
            BottomPort.Offset = new Point(newSize.Width / 2, newSize.Height);
            base.OnSizeChanged(newSize, oldSize);
        }
    }
}
