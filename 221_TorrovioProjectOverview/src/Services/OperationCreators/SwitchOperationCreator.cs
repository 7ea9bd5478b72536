/*
 * Completes operation models for switch blocks, either Switch or StringSwitch. The block's member
 * prototypes arrive as XML text. CompleteOperationModel parses that text and replaces the model's
 * prototypes with one per DynamicPropertyInfo element, each named after a switch case. Empty text
 * leaves the model untouched, and malformed XML is logged with the model returned unchanged.
 */
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectOverview.Models;
using Torrovio.Shared;
using RaltaRix.Automation;
using RaltaRix.Controls;
using RaltaRix.DynamicMembers;
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Torrovio.ProjectOverview.Services.OperationCreators
{
    [Torrovio.RaltaRix.Service(typeof (ISwitchOperationCreator), ServiceType.Singleton, SupportedContainers.Page)]
    public class SwitchOperationCreator : BaseOperationCreator, ISwitchOperationCreator, IOperationCreator
    {
        private readonly ILogger mLogger;

        public SwitchOperationCreator(
          IComponentInfoService componentInfoService,
          IComponentDictionaryService componentDictionary,
          ILogger logger)
          : base(componentInfoService, componentDictionary)
        {
            this.mLogger = logger;
        }

        public override bool CanHandleBlock(ConnectionBlockModel block)
        {
            if (block == null)
                throw new ArgumentNullException(nameof (block));
            // The type match is exact, so subclasses of either switch type are not accepted.
            return block.ConnectableType == typeof (Switch) || block.ConnectableType == typeof (Torrovio.Controls.StringSwitch);
        }

        public override OperationType GetOperationType(ConnectionBlockModel block)
        {
            if (block == null)
                throw new ArgumentNullException(nameof (block));
            // Returns Switch for any non-null block, without checking whether CanHandleBlock would
            // accept it.
            return OperationType.Switch;
        }

        public override OperationModel CompleteOperationModel(
          ConnectionBlockModel block,
          OperationModel operationModel)
        {
            if (block == null)
                throw new ArgumentNullException(nameof (block));
            if (operationModel == null)
                throw new ArgumentNullException(nameof (operationModel));
            // When there is no XML, the prototypes already on the model are kept.
            if (string.IsNullOrWhiteSpace(block.MemberPrototypesXml))
                return operationModel;
            XDocument xdocument;
            try
            {
                xdocument = XDocument.Parse(block.MemberPrototypesXml);
            }
            catch (XmlException ex)
            {
                // The parse failure is logged with the operation's instance id. The existing
                // prototypes survive, because they are cleared only after a successful parse.
                this.mLogger.LogError<SwitchOperationCreator>(Torrovio.Design.StudioLoggerConsts.AUTOMATION_OVERVIEW, ex, "Error parsing Member Prototypes for Switch component: " + operationModel.InstanceId);
                return operationModel;
            }
            // Once parsing succeeds, the old prototypes are dropped, so a valid document without
            // matching elements leaves the list empty.
            operationModel.MemberPrototypes.Clear();
            // Searches the whole tree at any depth for elements named with the full type name of
            // DynamicPropertyInfo, with no XML namespace.
            foreach (XElement xelement in xdocument.Descendants().Where<XElement>(e => e.Name == typeof (DynamicPropertyInfo).FullName))
            {
                // The name comes from the Value attribute of the element's first child's first
                // child; if any step is missing, the result is null.
                string memberName = xelement.Elements().FirstOrDefault<XElement>()?.Elements().FirstOrDefault<XElement>()?.Attribute("Value")?.Value;
                // Blank names are skipped and duplicate names are kept.
                if (!string.IsNullOrWhiteSpace(memberName))
                    operationModel.MemberPrototypes.Add(new MemberPrototype()
                    {
                        MemberName = memberName
                    });
            }
            return operationModel;
        }
    }
}
