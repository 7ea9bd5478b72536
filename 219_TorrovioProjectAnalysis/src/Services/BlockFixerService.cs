/*
 * Prepares a loaded automation model for analysis by filling in what its stored text leaves out.
 * For each block, it resolves the type names to runtime types. It turns each output link's target
 * part id into a block reference and also records the link on the target block's InputLinks. It
 * reads the block's member-prototype XML into MemberPrototypes, and the block's resolved
 * connectable type decides how that XML is read. All work mutates the blocks in place and nothing
 * is returned.
 */
namespace Torrovio.ProjectAnalysis.Services
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using System.Xml.XPath;
    using global::RaltaRix.Automation;
    using global::RaltaRix.Controls;
    using global::RaltaRix.DynamicMembers;
    using Torrovio.Core.Services;
    using Torrovio.RaltaRix;
    using Torrovio.ProjectAnalysis.Models;
    
    [Service(typeof (IBlockFixerService))]
    public class BlockFixerService : IBlockFixerService
    {
        private readonly ITypeResolutionService mTypeResolutionService;
        private readonly ILegacySerializer mLegacySerializer;

        public BlockFixerService(ITypeResolutionService typeResolutionService, ILegacySerializer legacySerializer)
        {
            this.mTypeResolutionService = typeResolutionService;
            this.mLegacySerializer = legacySerializer;
        }

        public void FixupBlocks(AutomationModel automation)
        {
            foreach (ConnectionBlockModel block in automation.Blocks)
            {
                if (!string.IsNullOrWhiteSpace(block.ConnectableTypeName))
                    block.ConnectableType = this.mTypeResolutionService.GetType(block.ConnectableTypeName, false);
                if (!string.IsNullOrWhiteSpace(block.InstanceTypeName))
                    block.InstanceType = this.mTypeResolutionService.GetType(block.InstanceTypeName, false);
                // The map is rebuilt from every block on each pass. A duplicate PartId makes Add
                // throw, and a link whose ToPartId matches no block makes the indexer below throw
                // KeyNotFoundException.
                Dictionary<int, ConnectionBlockModel> dictionary = new Dictionary<int, ConnectionBlockModel>(automation.Blocks.Count);
                foreach (ConnectionBlockModel blockModel in automation.Blocks)
                    dictionary.Add(blockModel.PartId, blockModel);
                foreach (LinkModel outputLink in block.OutputLinks)
                {
                    outputLink.ToBlock = dictionary[outputLink.ToPartId];
                    // Input links exist only through this step, so a block's InputLinks are
                    // complete only after every block that links to it has been visited.
                    outputLink.ToBlock.InputLinks.Add(outputLink);
                }
                if (!string.IsNullOrWhiteSpace(block.MemberPrototypesXml))
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(block.MemberPrototypesXml);
                    XPathNavigator navigator = xmlDocument.CreateNavigator();
                    // Moves from the document root onto its top element, so the serializer starts
                    // reading at the list node.
                    navigator.MoveToFirstChild();
                    // EntryPoint keeps only the first deserialized method. ExitPoint, LabelHost
                    // and strict subclasses of BaseSwitch (not BaseSwitch itself) wrap each
                    // reflected member. Any other type, including an unresolved null one, is read
                    // directly as MemberPrototype items.
                    if (block.ConnectableType == typeof (EntryPoint))
                    {
                        List<DynamicMethodInfo> methodInfoList = new List<DynamicMethodInfo>();
                        this.mLegacySerializer.ReadList(navigator, methodInfoList);
                        DynamicMethodInfo dynamicMethodInfo = methodInfoList.FirstOrDefault<DynamicMethodInfo>();
                        // An empty list adds nothing, so an EntryPoint block can end with no
                        // prototype.
                        if (dynamicMethodInfo != null)
                            block.MemberPrototypes.Add(new MemberPrototype(dynamicMethodInfo));
                    }
                    else if (block.ConnectableType == typeof (ExitPoint) || block.ConnectableType == typeof (LabelHost) || (block.ConnectableType != null && block.ConnectableType.IsSubclassOf(typeof (BaseSwitch))))
                    {
                        // The null check comes before IsSubclassOf because an unresolved type must
                        // not reach that call.
                        List<System.Reflection.MemberInfo> memberInfoList = new List<System.Reflection.MemberInfo>();
                        this.mLegacySerializer.ReadList(navigator, memberInfoList);
                        foreach (System.Reflection.MemberInfo member in memberInfoList)
                            block.MemberPrototypes.Add(new MemberPrototype(member));
                    }
                    else
                        this.mLegacySerializer.ReadList(navigator, block.MemberPrototypes);
                }
            }
        }
    }
}
