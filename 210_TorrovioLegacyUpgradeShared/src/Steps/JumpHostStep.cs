/*
 * For every automation file among the design component project files, this step finds each
 * JumpHost element and the LabelHost whose name attribute equals the JumpHost's ComponentName
 * value. It copies that Label's param names, in order, into new child elements under each of the
 * JumpHost's ParameterPrototype nodes. Each document is loaded through the persistence service,
 * edited in place as an XDocument, and saved back only when at least one JumpHost changed. A
 * failure in one file is logged and marks the step as failed, but the remaining files are still
 * processed.
 */
using Torrovio.RaltaRix;
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.Shared;
using Torrovio.Tools.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    [Service(typeof(IJumpHostStep))]
    public class JumpHostStep : BaseStep, IJumpHostStep
    {
        private readonly IProjectHelper mProjectHelper;
        private readonly IPersistenceService mPersistenceService;

        public JumpHostStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IConsoleLogger logger) : base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
        }

        public override string Name
        {
            get { return "JumpHost Upgrade"; }
        }

        public override string RunDescription
        {
            get { return "Upgrades JumpHosts."; }
        }

        public override string OptionsFlag
        {
            get { return "JumpHostUpgrade"; }
        }

        /// <summary>
        /// Any file that throws makes the result Error, otherwise it is Success; JumpHosts skipped
        /// for missing or mismatched data only produce warnings and leave the result unchanged.
        /// </summary>
        public override StepResult Run()
        {
            bool isSuccess = true;
            // EndsWith with a plain string is case-sensitive, so a file whose extension differs
            // only in letter case is not picked up here, while LabelHostStep compares extensions
            // case-insensitively.
            var automationFiles = mProjectHelper.GetDesignComponentProjectFiles().Where(f => f.EndsWith(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION));
            foreach (var filePath in automationFiles)
            {
                try
                {
                    // Reset for each file, so a file is only re-saved when at least one of its
                    // JumpHosts received new nodes.
                    bool isUpdated = false;

                    var content = mPersistenceService.Load(filePath);
                    var contentXmlDoc = new XDocument().Parse(content);
                    var rootElement = contentXmlDoc.Root;

                    //find all LabelHosts
                    var labelHosts = rootElement.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.LABEL_HOST).ToList();
                    // Both lists come from all descendants of the root, so LabelHosts and
                    // JumpHosts nested at any depth count; a file needs at least one of each
                    // before any pairing is possible.
                    if (labelHosts.Count == 0)
                    {
                        //No LabelHosts so just stop running.
                        continue;
                    }
                    //find all JumpHosts
                    var jumpHosts = rootElement.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.JUMP_HOST).ToList();
                    if (jumpHosts.Count == 0)
                    {
                        //No JumpHosts, so just stop running.
                        continue;
                    }

                    foreach (var jumpHost in jumpHosts)
                    {
                        //Get the ParameterPrototype nodes.
                        var jumpParameters = jumpHost.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.PARAMETER_PROTOTYPE).ToList();

                        // ParameterPrototype nodes are gathered at any depth in document order,
                        // and that order fixes which Label param name each prototype receives
                        // below.
                        if (jumpParameters.Count == 0)
                        {
                            //No Parameters so nothing to update, move on to the next Jumpost.
                            continue;
                        }

                        // A single existing PARAM_NAME_NODE under any prototype marks the whole
                        // JumpHost as done, so running the step again adds no duplicates; a
                        // JumpHost where only some prototypes have one is left as it is.
                        if (jumpParameters.Descendants().Any(n => n.Name.LocalName == DesignCompXmlConsts.PARAM_NAME_NODE))
                        {
                            //Legacy variables are already declared, skip this JumpHost.
                            continue;
                        }
                        //Get the ComponentName node.
                        var nameNode = jumpHost.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NAME_NODE);

                        //Get the Value of the ComponentName node.
                        var componentNameValue = nameNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                        // The null-conditional chain yields null when the ComponentName node or
                        // its value attribute is absent, and empty or whitespace values are
                        // treated the same way.
                        if (string.IsNullOrWhiteSpace(componentNameValue))
                        {
                            this.LogWarning($"Jump ComponentName value is missing. Cannot search for matching Label in '{filePath}'");
                            continue;
                        }

                        //Find the matching Label.
                        var matchingLabel = labelHosts.FirstOrDefault(n => n.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value == componentNameValue);
                        // Only the first LabelHost with that exact, case-sensitive name is used.
                        if (matchingLabel == null)
                        {
                            this.LogWarning($"Failed to find a matching Label Name for the Jump ComponentName '{componentNameValue}' in '{filePath}'");
                            continue;
                        }

                        //Retrive the necessary values from the Label.
                        var nameValues = new List<string>();
                        int paramCounter = 0;
                        // Label "param" elements are read at any depth in document order, so the
                        // i-th named param pairs with the i-th ParameterPrototype.
                        foreach (var matchingNames in matchingLabel.Descendants().Where(i => i.Name.LocalName == "param"))
                        {
                            var paramName = matchingNames.Attribute("name")?.Value;
                            // Only a missing name attribute is skipped; an empty name is still
                            // added. A skipped param lowers the count and can make the check below
                            // fail.
                            if (paramName == null)
                            {
                                this.LogWarning($"The param on the matching Label has a null name in '{filePath}'");
                                continue;
                            }
                            nameValues.Add(paramName);
                        }

                        // Pairing is by position, so counts must match exactly; for example, three
                        // Label params with one unnamed give two names, and a JumpHost with three
                        // prototypes is then skipped instead of reading past the end of the name
                        // list.
                        if (nameValues.Count != jumpParameters.Count())
                        {
                            this.LogWarning($"Number of valid LabelHost parameters does not match number of JumpHost parameters in '{filePath}'.");
                            continue;
                        }

                        isUpdated = true;
                        // Reset so the first prototype takes nameValues[0] and each following
                        // prototype takes the next name.
                        paramCounter = 0;
                        //Add the vars.
                        foreach (var varValue in jumpParameters)
                        {
                            var newParam = new XElement(DesignCompXmlConsts.PARAM_NAME_NODE);
                            newParam.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, nameValues[paramCounter++]);

                            //Attempt to add the new node after the defaultValue node, if none exists, add it to the end of the node.
                            var defaultValueNode = varValue.Elements().FirstOrDefault(e => e.Name.LocalName == DesignCompXmlConsts.DEFAULT_VALUE_NODE);
                            // Only direct children are searched for the default value node; the
                            // new node goes right after it, or becomes the last child when there
                            // is none.
                            if (defaultValueNode != null)
                            {
                                defaultValueNode.AddAfterSelf(newParam);
                            }
                            else
                            {
                                varValue.Add(newParam);
                            }
                        }
                    }

                    //Continue to the next file, no need to re-save.
                    if (!isUpdated)
                    {
                        continue;
                    }

                    //Everything is good to go here so serialize updates and save the file.
                    var updatedContent = contentXmlDoc.Serialize();
                    // The whole document is serialized and written back to the same path,
                    // replacing the previous content.
                    mPersistenceService.Save(filePath, updatedContent);

                    this.LogInformation($"Updated legacy variables for '{filePath}'");
                }
                catch (Exception ex)
                {
                    //We catch the specific exception here so we can log the individual file that errors rather than treat the whole run as an error.
                    isSuccess = false;
                    // The catch covers load, parse, edit and save, so a malformed file is reported
                    // by path and the loop moves on to the next file.
                    this.LogError(ex, $"Error while updating legacy variables in '{filePath}'.");
                    continue;
                }
            }

            return isSuccess ? StepResult.Success : StepResult.Error;
        }
    }
}
