/*
 * Turns a list of recorded steps into blocks in an automation diagram that is open in a designer
 * host. It can also insert one block that runs another automation. Generate and AddRunAutomation
 * both open the target automation and wrap its designer services in a GenerationInfo. They then
 * call InitializeAutomation to clear, reuse or extend the diagram, add entry and exit parameters,
 * and get the block to chain after. Each new block is created offscreen and handed, with its
 * helper data blocks, to AutomationLayout for placement. Any temporary exit point block is deleted
 * at the end, and the selection is reset to the root component.
 */
#pragma warning disable 1591

namespace Torrovio.Recording.Services
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Drawing;
	using System.Linq;
	using global::RaltaRix.Design;
	using global::RaltaRix.Utils.Extensions;
	using global::RaltaRix.Automation;
    using global::RaltaRix.Automation.Design;
	using global::RaltaRix.DynamicMembers;
    using global::RaltaRix.Automation.Design.Services;
	using global::RaltaRix.Automation.Design.ConnectionBlocks;
	using Torrovio.Recording.Models;
    using Torrovio.Recording.Shared.Services;
	using Torrovio.Core.ComponentServices;
	using Torrovio.Design.Services;
    using Torrovio.Recording.Shared.Models;

	/// <summary>
	/// Registered as one shared instance, and all fields are set once in the constructor. State for
	/// a single call is therefore carried in a GenerationInfo and in the callers' locals, never in
	/// fields.
	/// </summary>
	[global::Torrovio.RaltaRix.Service(typeof(IAutomationGenerator), global::Torrovio.RaltaRix.ServiceType.Singleton, global::Torrovio.RaltaRix.SupportedContainers.RaltaRixDesignhost | global::Torrovio.RaltaRix.SupportedContainers.Studio)]
	public class AutomationGenerator : IAutomationGenerator
	{
        /// <summary>
        /// Member name used on the variable side of every data link to or from a variable block. It
        /// is also passed to CreateVariableBlock as the member that block exposes.
        /// </summary>
        public const string VALUE_PROPERTY = "Value";
		private readonly global::Torrovio.Core.ComponentServices.IComponentInfoService mComponentInfo;
		private readonly IComponentDictionaryService mComponentDictionary;
		private readonly global::Torrovio.Design.Services.IDesignComponentDependenciesService mDesignComponentDependenciesService;
		private readonly IAutomationCreationService mAutomationCreationService;
		private readonly IParameterInfoService mParameterInfoService;
		private readonly IVariableInfoService mVariableInfoService;
        /// <summary>
        /// One layout helper serves every call. The running position (rightmostX, lowestY,
        /// previousRectangle) lives in the caller's locals and is passed to it by ref.
        /// </summary>
        private readonly AutomationLayout mAutomationLayout;

		/// <summary>
		/// Services are stored without null checks, so a missing service only shows up when it is
		/// first used.
		/// </summary>
		public AutomationGenerator(global::Torrovio.Core.ComponentServices.IComponentInfoService componentInfo, IComponentDictionaryService componentDictionary, global::Torrovio.Design.Services.IDesignComponentDependenciesService designComponentDependenciesService, IAutomationCreationService automationCreationService, IParameterInfoService parameterInfoService, IVariableInfoService variableInfoService)
		{
			this.mComponentInfo = componentInfo;
            this.mComponentDictionary = componentDictionary;
            this.mDesignComponentDependenciesService = designComponentDependenciesService;
			this.mAutomationCreationService = automationCreationService;
			this.mParameterInfoService = parameterInfoService;
			this.mVariableInfoService = variableInfoService;
            this.mAutomationLayout = new AutomationLayout();
		}

		/// <summary>
		/// Generates an automation for a step sequence.
		/// </summary>
		/// <param name="steps">Collection of steps to automate.</param>
		/// <param name="automationId">The ComponentIdentity of the automation to generate into.</param>
		/// <param name="automationGeneration">Whether to generate as a new automation or add to an existing.</param>
		/// <param name="externalAutomation">Indicates whether the automation should return control of the application</param>
		public IEnumerable<IConnectionBlock> Generate(ICollection<Step> steps, ComponentIdentity automationId, AutomationGeneration automationGeneration, bool externalAutomation)
		{
            // Both arguments are checked before the automation is opened, so bad input changes
            // nothing in the designer.
            if (steps == null)
                throw new ArgumentNullException("steps");

            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentNullException("automationId");

			var createdBlocks = new List<IConnectionBlock>();

            // Open Automation and get Automation components
			IComponent automationComponent;
			// The opened root component must be sited, because its Site is the only route to the
			// designer host used below.
			mAutomationCreationService.OpenAutomation(automationId, out automationComponent);

            var designerHost = automationComponent.Site.GetService<IDesignerHost>(true);
			var selectionService = designerHost.GetService<ISelectionService>(true);

            var genInfo = new GenerationInfo(designerHost, automationId);

            // Read before any change so that the exit point check after the loop can tell whether
            // the designer created an exit point during generation.
            var hasExitPoint = genInfo.Automator.GetExitPoints().Any();

            // These defaults match the entry point position 60,40 used in InitializeAutomation.
            // That method overwrites them when it finds a block to chain after.
            var rightmostX = 60f;
            var lowestY = 40f;
            var previousRectangle = RectangleF.Empty;

            // An external automation gets only the parameters its steps reference. Otherwise every
            // input and output parameter known to the parameter service is added to the entry and
            // exit blocks.
            IConnectionBlock previousBlock = InitializeAutomation(steps, automationGeneration, genInfo, ref rightmostX, ref lowestY, !externalAutomation);

			foreach (var step in steps)
			{
				var newInputBlocks = new List<IConnectionBlock>();
				var newOutputBlocks = new List<IConnectionBlock>();

				// The helper fills newInputBlocks and newOutputBlocks with the data blocks it
				// wires to the step block, so layout can place them around it.
				var newBlock = AddBlock(step, genInfo, ref newInputBlocks, ref newOutputBlocks);
				
				if (newBlock != null)
				{
                    mAutomationLayout.PositionNewBlocks(previousBlock, newBlock, newInputBlocks, newOutputBlocks, genInfo, ref rightmostX, ref lowestY, ref previousRectangle);
				}
				else
				{
					// A null block means the step's member usage has no handler or block creation
					// failed. Generation stops here, and the blocks already added stay in the
					// diagram.
					throw new ApplicationException("newBlock does not implement IConnectionBlock.");
				}

				createdBlocks.Add(newBlock);
				// Each step block becomes the anchor for the next, so blocks follow in recorded
				// order.
				previousBlock = newBlock;
			}

			// add exit point for standalone generation or when an exit point block was automatically created by the AutomationDesigner
			if (automationGeneration == AutomationGeneration.Overwrite || (!hasExitPoint && genInfo.Automator.GetExitPoints().Any()))
			{
				var newInputBlocks = new List<IConnectionBlock>();
				var newOutputBlocks = new List<IConnectionBlock>();

				// The final exit point is created offscreen with no name, unlike the temporary one
				// named "TempExitPoint". Layout then moves it after the last step block.
				var newExitBlock = AddExitBlock(genInfo, ref newInputBlocks);

				if (newExitBlock != null)
				{
					createdBlocks.Add(newExitBlock);
                    mAutomationLayout.PositionNewBlocks(previousBlock, newExitBlock, newInputBlocks, newOutputBlocks, genInfo, ref rightmostX, ref lowestY, ref previousRectangle);
				}
				else
				{
                    throw new ApplicationException("newBlock does not implement IConnectionBlock.");
				}

			}

            // The temporary exit point was only a holder for output parameters while blocks were
            // wired. It is removed once generation is complete.
            if (genInfo.TempExitPointBlock != null)
            {
                genInfo.BlockCreator.DeleteBlock(genInfo.TempExitPointBlock.PartID);
            }

			// Selecting the root component leaves the designer focused on the automation as a
			// whole, not on the last created block.
			var selection = new IComponent[] { designerHost.RootComponent };
			selectionService.SetSelectedComponents(selection);

			// Holds the step blocks and the final exit block only; the helper data blocks are not
			// included.
			return createdBlocks;
		}

		/// <summary>
		/// Appends one block that runs the automation automationId to the end of the parent
		/// automation's chain. The same open, initialize, position and clean up sequence as
		/// Generate is used.
		/// </summary>
		public void AddRunAutomation(ComponentIdentity automationId, ComponentIdentity parentAutomationId)
		{
			if (ComponentIdentity.IsNullOrEmpty(automationId))
				throw new ArgumentNullException("automationId");

			if (ComponentIdentity.IsNullOrEmpty(parentAutomationId))
				throw new ArgumentNullException("parentAutomationId");

			// Open parent Automation and get Automation components
			IComponent automationComponent;
			mAutomationCreationService.OpenAutomation(parentAutomationId, out automationComponent);
			
			var designerHost = automationComponent.Site.GetService<IDesignerHost>(true);
			var selectionService = designerHost.GetService<ISelectionService>(true);

            var genInfo = new GenerationInfo(designerHost, parentAutomationId);

            float rightmostX = 60f;
            float lowestY = 40f;
            var previousRectangle = RectangleF.Empty;

            // An empty step list with AddToExisting never clears the diagram. With addAllParams
            // set to true, every input and output parameter from the parameter service is added.
            IConnectionBlock previousBlock = InitializeAutomation(new List<Step> { }, AutomationGeneration.AddToExisting, genInfo, ref rightmostX, ref lowestY, true);

            var newInputBlocks = new List<IConnectionBlock>();
			var newOutputBlocks = new List<IConnectionBlock>();

			// AddRunBlock returns null when the automation to run has no entry point id, which
			// makes the next branch throw.
			var newBlock = AddRunBlock(automationId, genInfo, ref newInputBlocks);
			
			if (newBlock != null)
			{
                mAutomationLayout.PositionNewBlocks(previousBlock, newBlock, newInputBlocks, newOutputBlocks, genInfo, ref rightmostX, ref lowestY, ref previousRectangle);
			}
			else
			{
                throw new ApplicationException("newBlock does not implement IConnectionBlock.");
			}
            
            if (genInfo.TempExitPointBlock != null)
            {
                genInfo.BlockCreator.DeleteBlock(genInfo.TempExitPointBlock.PartID);
            }

            var selection = new IComponent[] { designerHost.RootComponent };
            selectionService.SetSelectedComponents(selection);
        }

        /// <summary>
        /// Prepares the diagram before blocks are added and returns the block that the first new
        /// block should follow, or null. On Overwrite it clears the diagram and reuses or recreates
        /// the entry block. On AddToExisting it walks the existing execution chain to find where to
        /// append. It then adds the needed parameters and sets rightmostX and lowestY from the
        /// returned block.
        /// </summary>
        protected internal IConnectionBlock InitializeAutomation(ICollection<Step> steps, AutomationGeneration automationGeneration, GenerationInfo generationInfo, ref float rightmostX, ref float lowestY, bool addAllParams)
        {
            IConnectionBlock clearedEntryBlock;

            if (automationGeneration == AutomationGeneration.Overwrite)
            {
                // The overload with an out parameter clears the diagram but hands back an entry
                // block that survives the clear.
                generationInfo.AutomationDesigner.ClearAutomation(out clearedEntryBlock);
                generationInfo.EntryPointBlock = clearedEntryBlock;
            }
            else
            {
                // When adding to an existing automation, the first block implementing
                // IEntryExitPointBlock is taken as the entry point.
                generationInfo.EntryPointBlock = generationInfo.AutomationDesigner.GetBlocks().FirstOrDefault(b => b is IEntryExitPointBlock);
            }

            var compIndexService = generationInfo.DesignerHost.GetService<IComponentIndexService>(true);

            //do this so that we can add input parameters in the entry point
            if (generationInfo.EntryPointBlock != null && !StepsMatchEntryPoint(steps, generationInfo.EntryPointBlock) && automationGeneration == AutomationGeneration.Overwrite)
            {
                // On Overwrite, if the kept entry block lacks the parameters the steps need, the
                // diagram is cleared again without keeping it. The null entry point then makes the
                // next branch build a fresh one.
                generationInfo.AutomationDesigner.ClearAutomation();
                generationInfo.EntryPointBlock = null;
            }

			IConnectionBlock previousBlock;

            if (generationInfo.EntryPointBlock == null)
            {
                // A fresh entry block is placed at the layout origin. A temporary exit point is
                // placed offscreen so that output parameters have a block to live on.
                generationInfo.EntryPointBlock = generationInfo.AutomationDesigner.CreateEntryPointBlock(60, 40);
                previousBlock = generationInfo.EntryPointBlock ?? throw new ApplicationException("Unable to create EntryPointBlock");
                generationInfo.TempExitPointBlock = generationInfo.AutomationDesigner.CreateExitPointBlock(AutomationLayout.OFFSCREEN_X, AutomationLayout.OFFSCREEN_Y, "TempExitPoint");
            }
            else if (automationGeneration == AutomationGeneration.Overwrite)
            {
                // A reused entry block is moved back to the origin so the new chain starts from
                // the same place as a fresh one.
                generationInfo.EntryPointBlock.Left = 60f;
                generationInfo.EntryPointBlock.Top = 40f;
                previousBlock = generationInfo.EntryPointBlock;
            }
            else
            {
                //reset rightmost x and place lowest y below all existing blocks
                var lastBlockInGeneration = generationInfo.AutomationDesigner.GetBlocks();
                // The blocks here always include the entry block, so Max has a value. For example,
                // if the lowest existing block ends at 300, new blocks start at 340.
                rightmostX = 60f;
                lowestY = lastBlockInGeneration.Max(b => b.Bottom) + 40f;

                //find the block in the automation that we should actually start adding to (should be the last block)
                previousBlock = null;
                // Follows single execution links from the entry block. A block with no outgoing
                // execution link becomes previousBlock unless it is an exit point. For example,
                // Entry→A ends with A, Entry→A→Exit ends with null, and a fork with two links
                // stops with null.
                IConnectionBlock currentBlock = generationInfo.EntryPointBlock;
                while (currentBlock != null)
                {
                    var executionLinks = currentBlock.OutgoingLinks.Where(link => link.IsExecutionLink);
                    var linkCount = executionLinks.Count();
                    if (linkCount == 0)
                    {
                        // If we encounter the exit point block break.  This should be the previousBlock 
                        // at this point unless we determine there are parameters added below that we 
                        // need to lay out.
                        if (currentBlock is IExitPointBlock)
                        {
                            break;
                        }

                        previousBlock = currentBlock;
                        break;
					}
					else if (linkCount > 1)
					{
						break;
					}

                    // The lazy Where query is evaluated again here, and exactly one execution link
                    // exists at this point.
                    currentBlock = executionLinks.First().ToBlock;
                }
            }

            //add in parameters to automation
            var inputParams = mParameterInfoService.GetInputParameters();
            if (!addAllParams)
            {
                // Keeps only parameters the steps use, one per alias, and the first step's
                // ParameterInfo wins. For example, two steps bound to alias Qty add a single entry
                // parameter.
                var processedSteps = new List<Step>(steps.Where(s => s.PrimaryInput.InputType == InputTypes.Parameter && s.PrimaryInput.ParameterInfo != null));
                inputParams = processedSteps.GroupBy(s => s.PrimaryInput.ParameterInfo.Alias)
                                            .Select(g => g.First().PrimaryInput.ParameterInfo).ToList();
            }
            if (inputParams.Count > 0)
            {
                var entryBlock = generationInfo.EntryPointBlock as IEntryPointBlock;
                foreach (var inputInfo in inputParams)
                {
                    // Checking by alias skips parameters already present, so repeated generation
                    // does not add duplicates.
                    if (entryBlock.EntryPointParams.GetParameter(inputInfo.Alias) == null)
                    {
                        // The parameter is added under its Name and then renamed when the alias
                        // differs, so the entry block exposes it under the alias.
                        entryBlock.AddParam(inputInfo.Name, inputInfo.Type);
                        if (inputInfo.Name != inputInfo.Alias)
                        {
                            entryBlock.EntryPointParams.RenameParameter(inputInfo.Name, inputInfo.Alias);
                        }
                    }
                }
            }

            //add out parameters to automation
            var outputParams = mParameterInfoService.GetOutputParameters();
            if (!addAllParams)
            {
                var processedSteps = new List<Step>(steps.Where(step => step.OutputInfo.OutputType == OutputTypes.Parameter && step.OutputInfo.ParameterInfo != null));

                outputParams = processedSteps.GroupBy(s => s.OutputInfo.ParameterInfo.Alias)
                                .Select(g => g.First().OutputInfo.ParameterInfo).ToList();
            }
            if (outputParams.Count > 0)
            {
                // The temporary exit block from the fresh entry path is reused if it exists;
                // otherwise one is created offscreen.
                generationInfo.TempExitPointBlock = generationInfo.TempExitPointBlock 
                                                    ?? generationInfo.AutomationDesigner.CreateExitPointBlock(AutomationLayout.OFFSCREEN_X, AutomationLayout.OFFSCREEN_Y, "TempExitPoint");

                var exitBlock = generationInfo.TempExitPointBlock as IExitPointBlock;

                foreach (var outputInfo in outputParams)
                {
                    // Exit block parameters are reached through the EntryPointParams property too,
                    // and they are added directly under the alias with no rename step.
                    if (exitBlock.EntryPointParams.GetParameter(outputInfo.Alias) == null)
                    {
                        exitBlock.AddParam(outputInfo.Alias, outputInfo.Type);
                    }
                }
            }

            // When no previous block was found (a forked chain, or a chain ending in an exit
            // point), the values set in the AddToExisting branch or the caller's defaults remain.
            if (previousBlock != null)
			{
				rightmostX = previousBlock.Right;
				lowestY = previousBlock.Bottom;
            }

            return previousBlock;
        }

		/// <summary>
		/// Returns true only when each distinct input alias used by the steps has an In parameter
		/// of the same type, and each output alias has an Out parameter of the same type. Aliases
		/// are compared without regard to case. A quick count check runs first: for example, 2
		/// inputs plus 1 output against 2 In parameters gives 3 &gt; 2, so the result is false at
		/// once.
		/// </summary>
		private bool StepsMatchEntryPoint(IEnumerable<Step> steps, IConnectionBlock entryPointBlock)
		{
			var entryParams = (entryPointBlock as global::RaltaRix.Automation.Design.ConnectionBlocks.IEntryPointBlock).EntryPointParams;
            var entryParamsList = new List<DynamicParameterInfo>(entryParams.GetParameters());

            var processedSteps = new List<Step>(steps.Where(step => step.PrimaryInput.InputType == InputTypes.Parameter && step.PrimaryInput.ParameterInfo != null));

            var inputParams = processedSteps.GroupBy(s => s.PrimaryInput.ParameterInfo.Alias)
                            .Select(g => g.First().PrimaryInput.ParameterInfo).ToList();

            processedSteps = new List<Step>(steps.Where(step => step.OutputInfo.OutputType == OutputTypes.Parameter && step.OutputInfo.ParameterInfo != null));

            var outputParams = processedSteps.GroupBy(s => s.OutputInfo.ParameterInfo.Alias)
                            .Select(g => g.First().OutputInfo.ParameterInfo).ToList();



            if ((inputParams.Count + outputParams.Count) > entryParamsList.Count(p => p.IsIn))
            {
                return false;
            }

			foreach (var inputParamInfo in inputParams)
			{
                var foundParam = entryParamsList.FirstOrDefault(p => p.AliasName.Equals(inputParamInfo.Alias, StringComparison.OrdinalIgnoreCase)
                                                                        && p.IsIn
                                                                        && p.ParameterType == inputParamInfo.Type);
				if (foundParam == null)
				{
					return false;
				}
			}

			foreach (var outputParamInfo in outputParams)
			{
				var foundParam = entryParamsList.FirstOrDefault(p => p.AliasName.Equals(outputParamInfo.Alias, StringComparison.OrdinalIgnoreCase)
                                                                        && p.IsOut
                                                                        && p.ParameterType == outputParamInfo.Type);
				if (foundParam == null)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Creates a block that calls the entry point method of another automation, after adding
		/// that automation as a dependency. For each of the method's In parameters, it makes sure
		/// this automation's entry block has a parameter with the same alias and feeds it through a
		/// data source block. Returns null when the other automation has no entry point id.
		/// </summary>
		IConnectionBlock AddRunBlock(ComponentIdentity remoteIdAutomation, GenerationInfo generationInfo, ref List<IConnectionBlock> inputBlocks)
		{
			var entryPointId = mParameterInfoService.GetEntryPointId(remoteIdAutomation);

			if (ComponentIdentity.IsNullOrEmpty(entryPointId))
				return null;

			IComponent remoteAutomation;
			mComponentDictionary.TryGet(remoteIdAutomation, out remoteAutomation);

			IComponent entryPoint;
			mComponentDictionary.TryGet(entryPointId, out entryPoint);

			var remoteAutomationIParamHost = entryPoint as IParamHost;
			// The entry point component supplies both the method the block will call and the
			// parameter list used for wiring.
			var methodInfo = remoteAutomationIParamHost.GetMethodInfo();
			var parameters = remoteAutomationIParamHost.GetParameters();

			AddAutomation(remoteIdAutomation, generationInfo);
			
			// Only the first block returned by CreateComponentBlock is used.
			var newBlock = generationInfo.BlockCreator.CreateComponentBlock(AutomationLayout.OFFSCREEN_X, AutomationLayout.OFFSCREEN_Y, remoteAutomation, new[] { methodInfo }).FirstOrDefault();

			if (newBlock != null && parameters != null && parameters.Length > 0)
			{
				var inputParams = parameters.Where(p => p.IsIn);

				var entryBlock = generationInfo.EntryPointBlock as IEntryPointBlock;

				foreach (var inputParam in inputParams)
				{
					var entryParam = entryBlock.EntryPointParams.GetParameter(inputParam.AliasName);

					if (entryParam == null)
					{
						entryBlock.AddParam(inputParam.Name, inputParam.ParameterType);
						if (inputParam.Name != inputParam.AliasName)
						{
							entryBlock.EntryPointParams.RenameParameter(inputParam.Name, inputParam.AliasName);
						}
						// The parameter is fetched again after add and rename so that entryParam
						// refers to the newly created one. Its Name is used as the source member.
						entryParam = entryBlock.EntryPointParams.GetParameter(inputParam.AliasName);
					}

					// The run block's member is the other automation's parameter alias, and the
					// source is this automation's matching entry parameter.
					AddInputParamDataSourceBlock(generationInfo, newBlock, remoteIdAutomation, inputParam.AliasName, entryParam.Name, ref inputBlocks);
				}
			}

			return newBlock;
		}

        /// <summary>
        /// Always returns the block from CreateExitPointBlock; the input list is not touched.
        /// </summary>
        private IConnectionBlock AddExitBlock(GenerationInfo generationInfo, ref List<IConnectionBlock> inputBlocks)
        {
            return generationInfo.AutomationDesigner.CreateExitPointBlock(AutomationLayout.OFFSCREEN_X, AutomationLayout.OFFSCREEN_Y, null);
        }

		/// <summary>
		/// Builds the block for one step and dispatches on its member usage. A manual method step
		/// with an out parameter takes a separate path so the out value can be wired as an output.
		/// Any other member usage returns null, which Generate turns into an exception.
		/// </summary>
		private IConnectionBlock AddBlock(Step step, GenerationInfo generationInfo, ref List<IConnectionBlock> inputBlocks, ref List<IConnectionBlock> outputBlocks)
		{
			// Recorded steps need the application that owns their control as a dependency of the
			// automation; manual steps skip this.
			if (!(step is ManualStep))
			{
				AddApplication(step.ControlId, generationInfo);
			}

			switch (step.MemberData.MemberUsage)
			{
				case MemberUsage.PropertySet:
					{
						return(AddPropertySetBlock(step, generationInfo, ref inputBlocks));
					}
				case MemberUsage.PropertyGet:
					{
						return(AddPropertyGetBlock(step, generationInfo, ref outputBlocks));
					}
				case MemberUsage.Method:
					{
						if (step is ManualStep && HasOutParam(step))
						{
							return (AddActionBlockForManualStep(step, generationInfo, ref inputBlocks, ref outputBlocks));
						}
						else
						{
							return (AddActionBlock(step, generationInfo, ref inputBlocks));
						}
					}
				default:
					return null;
			}
		}

		/// <summary>
		/// Builds a method block for a manual step that has an out parameter. Inputs are matched by
		/// position to the method's parameters, and the first out parameter's slot is skipped. That
		/// out parameter is then wired to an output parameter or variable. For example, with
		/// Do(string a, out int b, int c), inputs 0 and 2 are wired and b becomes the output. Only
		/// Static and Parameter inputs are handled here.
		/// </summary>
		private IConnectionBlock AddActionBlockForManualStep(Step step, GenerationInfo generationInfo, ref List<IConnectionBlock> inputBlocks, ref List<IConnectionBlock> outputBlocks)
		{
			var newBlock = generationInfo.BlockCreator.CreateMethodBlock(AutomationLayout.OFFSCREEN_X, AutomationLayout.OFFSCREEN_Y, step.MemberData.DisplayName, step.MemberData.MemberInfo.DeclaringType);
			if (newBlock == null)
				return null;

			var methodInfo = step.MemberData.MemberInfo as System.Reflection.MethodInfo;
			var paramArray = methodInfo.GetParameters();

			if (paramArray.Length > 0)
			{
				// HasOutParam was true before this method was called, so the index found here is
				// never -1.
				var outParamIndex = Array.FindIndex(paramArray, p => p.IsOut);
				for (int i = 0; i < step.InputInfo.Length; i++)
				{
					if (i != outParamIndex)
					{
						var inputInfo = step.InputInfo[i];
						var paramInfo = paramArray[i];

						switch (inputInfo.InputType)
						{
							case InputTypes.Static:
								SetStaticValueParam(newBlock, paramInfo.Name, inputInfo.InputValue);
								break;
							case InputTypes.Parameter:
								if (inputInfo.ParameterInfo != null)
								{
									AddInputParamDataSourceBlock(generationInfo, newBlock, step.ControlId, paramInfo.Name, inputInfo.ParameterInfo.Name, ref inputBlocks);
								}
								break;
						}
					}
				}

				// If the step has no OutputInfo target of the two handled kinds, the out parameter
				// stays unwired.
				var outParam = paramArray[outParamIndex];
				switch (step.OutputInfo.OutputType)
				{
					case OutputTypes.Parameter:
						{
							if (step.OutputInfo.ParameterInfo != null)
							{
								AddOutputParamDataTargetBlock(generationInfo, newBlock, step.ControlId, step, outParam.Name, step.OutputInfo.ParameterInfo.Name, ref outputBlocks);
							}
						}
						break;
					case OutputTypes.Variable:
						{
							if (step.OutputInfo.VariableInfo != null)
							{
								AddOutputVariableDataTargetBlock(generationInfo, newBlock, step.ControlId, outParam.Name, step.OutputInfo.VariableInfo, ref outputBlocks);
							}
						}
						break;
				}

			}
			return newBlock;
		}

        /// <summary>
        /// Builds a method block for a step. Manual steps resolve the method by display name and
        /// declaring type; recorded steps resolve it by control id and method name. Each input is
        /// matched by position to the method's parameters and becomes a static default, a parameter
        /// source, a control copy or a variable source.
        /// </summary>
        private IConnectionBlock AddActionBlock(Step step, GenerationInfo generationInfo, ref List<IConnectionBlock> inputBlocks)
		{
			var methodInfo = step.MemberData.MemberInfo as System.Reflection.MethodInfo;
			IConnectionBlock newBlock = null;
			if (step is ManualStep)
			{
				newBlock = generationInfo.BlockCreator.CreateMethodBlock(AutomationLayout.OFFSCREEN_X, AutomationLayout.OFFSCREEN_Y, step.MemberData.DisplayName, step.MemberData.MemberInfo.DeclaringType);
			}
			else
			{
				newBlock = generationInfo.BlockCreator.CreateMethodBlock(AutomationLayout.OFFSCREEN_X, AutomationLayout.OFFSCREEN_Y, step.ControlId, methodInfo.Name);
			}

			if (newBlock == null)
				return null;

			var paramArray = methodInfo.GetParameters();
			if (paramArray != null && paramArray.Length > 0)
			{
				// InputInfo is indexed in step with the method's parameter array, so both must
				// describe the same parameters in the same order.
				for (int i = 0; i < step.InputInfo.Length; i++)
				{
					var inputInfo = step.InputInfo[i];
					var paramInfo = paramArray[i];

					switch (inputInfo.InputType)
					{
						case InputTypes.Static:
							SetStaticValueParam(newBlock, paramInfo.Name, inputInfo.InputValue);
							break;
						case InputTypes.Parameter:
							if (inputInfo.ParameterInfo != null)
							{
								AddInputParamDataSourceBlock(generationInfo, newBlock, step.ControlId, paramInfo.Name, inputInfo.ParameterInfo.Name, ref inputBlocks);
							}
							break;
						case InputTypes.Control:
							AddCopyFromControlSourceBlock(generationInfo, newBlock, step.Application, inputInfo, paramInfo.Name, inputBlocks);
							break;
						case InputTypes.Variable:
							if (inputInfo.VariableInputInfo != null)
							{
                                AddInputVariableDataTargetBlock(generationInfo, newBlock, step.ControlId, paramInfo.Name, inputInfo.VariableInputInfo, ref inputBlocks);
							}
							break;
					}
				}
			}
			return newBlock;
		}

        private IConnectionBlock AddPropertySetBlock(Step step, GenerationInfo generationInfo, ref List<IConnectionBlock> inputBlocks)
		{
			// AddApplication skips dependencies that are already used, so calling it again after
			// AddBlock adds nothing twice. It also covers manual steps, which AddBlock skipped.
			var propertyInfo = step.MemberData.MemberInfo as System.Reflection.PropertyInfo;

			AddApplication(step.ControlId, generationInfo);

			var newBlock = generationInfo.BlockCreator.CreatePropertyBlock(AutomationLayout.OFFSCREEN_X, AutomationLayout.OFFSCREEN_Y, step.ControlId, propertyInfo.Name);

			if (newBlock == null)
				return null;

			// The property block's own member name is the target for every kind of input, whether
			// a static value, a parameter, a control or a variable.
			switch (step.PrimaryInput.InputType)
			{
				case InputTypes.Static:
					SetStaticValueParam(newBlock, propertyInfo.Name, step.PrimaryInput.InputValue);
					break;
				case InputTypes.Parameter:
					if (step.PrimaryInput.ParameterInfo != null)
					{
						AddInputParamDataSourceBlock(generationInfo, newBlock, step.ControlId, propertyInfo.Name, step.PrimaryInput.ParameterInfo.Name, ref inputBlocks);
					}
					break;
				case InputTypes.Control:
					AddCopyFromControlSourceBlock(generationInfo, newBlock, step.Application, step.PrimaryInput, propertyInfo.Name, inputBlocks);
					break;
				case InputTypes.Variable:
					if (step.PrimaryInput.VariableInputInfo != null)
					{
						AddInputVariableDataTargetBlock(generationInfo, newBlock, step.ControlId, propertyInfo.Name, step.PrimaryInput.VariableInputInfo, ref inputBlocks);
					}
					break;
			}
			return newBlock;
		}

        /// <summary>
        /// Builds a property block that reads the step's property. The value is wired out to an
        /// output parameter of the exit block or to a variable, depending on the step's OutputInfo.
        /// </summary>
        private IConnectionBlock AddPropertyGetBlock(Step step, GenerationInfo generationInfo, ref List<IConnectionBlock> outputBlocks)
		{
			var propertyInfo = step.MemberData.MemberInfo as System.Reflection.PropertyInfo;
			AddApplication(step.ControlId, generationInfo);
			var newBlock = generationInfo.BlockCreator.CreatePropertyBlock(AutomationLayout.OFFSCREEN_X, AutomationLayout.OFFSCREEN_Y, step.ControlId, propertyInfo.Name);

			if (newBlock == null)
				return null;

			switch (step.OutputInfo.OutputType)
			{
				case OutputTypes.Parameter:
					{
						if (step.OutputInfo.ParameterInfo != null)
						{
							AddOutputParamDataTargetBlock(generationInfo, newBlock, step.ControlId, step, propertyInfo.Name, step.OutputInfo.ParameterInfo.Name, ref outputBlocks);
						}
					}
					break;
				case OutputTypes.Variable:
					{
						if (step.OutputInfo.VariableInfo != null)
						{
							AddOutputVariableDataTargetBlock(generationInfo, newBlock, step.ControlId, propertyInfo.Name, step.OutputInfo.VariableInfo, ref outputBlocks);
						}
					}
					break;
			}
			return newBlock;
		}

		void SetStaticValueParam(IConnectionBlock block, string memberName, object value)
		{
			(block as IConnectionFittings)?.SetFittingsDefaultValue(memberName, value);
		}

		/// <summary>
		/// Creates a property block that reads one parameter from this automation's entry point and
		/// links it into the given block's member. Nothing happens if the entry block is not an
		/// IEntryPointBlock or the entry point id is empty. Convert.ToInt16 rounds and throws
		/// OverflowException outside the Int16 range.
		/// </summary>
		private void AddInputParamDataSourceBlock(GenerationInfo generationInfo, IConnectionBlock block, ComponentIdentity compId, string memberName, string paramName, ref List<IConnectionBlock> inputBlocks)
		{
			var entryPointParams = (generationInfo.EntryPointBlock as IEntryPointBlock)?.EntryPointParams;

			if (entryPointParams != null)
			{
                var entryPointId = mParameterInfoService.GetEntryPointId(generationInfo.AutomationId);

				if (ComponentIdentity.IsNullOrEmpty(entryPointId))
					return;

				//create dbsb for each input/output param
				var stepRight = Convert.ToInt16(block.Right + 50);
				var stepBottom = Convert.ToInt16(block.Bottom + 50);
				var newInputBlock = generationInfo.BlockCreator.CreatePropertyBlock(stepRight, stepBottom, entryPointId, paramName);
				inputBlocks.Add(newInputBlock);
				// The source is placed left of and below its target. For example, a target at Left
				// 200 and Bottom 150 with a source 100 wide gives Left 80 and Top 190.
				newInputBlock.Left = block.Left - newInputBlock.Width - 20;
				newInputBlock.Top = block.Bottom + 40;

				// Data flows from the parameter to the member, which is the reverse of the output
				// variant.
				generationInfo.BlockCreator.CreateDataLink(newInputBlock as IDataBlock, block as IDataBlock, paramName, memberName);

			}
		}

		/// <summary>
		/// Wires a block's member out to a parameter through a property block on the entry point
		/// component. This only runs when a temporary exit point block holds output parameters. The
		/// new block is placed right of and below the source, at Right+20 and Bottom+40.
		/// </summary>
		private void AddOutputParamDataTargetBlock(GenerationInfo generationInfo, IConnectionBlock block, ComponentIdentity compId, Step step, string memberName, string paramName, ref List<IConnectionBlock> outputBlocks)
		{
			var exitPointParams = (generationInfo.TempExitPointBlock as IExitPointBlock)?.EntryPointParams;
			if (exitPointParams != null)
			{
                var entryPointId = mParameterInfoService.GetEntryPointId(generationInfo.AutomationId);

				if (ComponentIdentity.IsNullOrEmpty(entryPointId))
					return;

				//create dbsb for each output param
				var stepRight = Convert.ToInt16(block.Right + 50);
				var stepBottom = Convert.ToInt16(block.Bottom + 50);
                var newOutputBlock = generationInfo.BlockCreator.CreatePropertyBlock(stepRight, stepBottom, entryPointId, paramName);
                outputBlocks.Add(newOutputBlock);
                newOutputBlock.Left = block.Right + 20;
                newOutputBlock.Top = block.Bottom + 40;

				generationInfo.BlockCreator.CreateDataLink(block as IDataBlock, newOutputBlock as IDataBlock, memberName, paramName);
			}
		}

        private void AddInputVariableDataTargetBlock(GenerationInfo generationInfo, IConnectionBlock block, ComponentIdentity compId, string memberName, VariableInfo varInfo, ref List<IConnectionBlock> inputBlocks)
        {
            // If we don't have a Variable Id, look it up temporarily for use in this recording.
            if (ComponentIdentity.IsNullOrEmpty(varInfo.VariableId))
            {
                // Only the local copy is replaced, so the caller's VariableInfo keeps its empty
                // id.
                varInfo = mVariableInfoService.GetVariableInfoFromName(varInfo.Name);
            }

            //create variable for each input/output param
            var stepRight = Convert.ToInt16(block.Right + 50);
            var stepBottom = Convert.ToInt16(block.Bottom + 50);
            // Unlike the parameter helpers, the variable block keeps its creation position here,
            // and a null result is skipped rather than added.
            var newInputBlock = generationInfo.BlockCreator.CreateVariableBlock(stepRight, stepBottom, varInfo.VariableId, varInfo.Name, varInfo.Type, VALUE_PROPERTY);
            if(newInputBlock != null)
            { 
                inputBlocks.Add(newInputBlock);
                generationInfo.BlockCreator.CreateDataLink(newInputBlock as IDataBlock, block as IDataBlock, VALUE_PROPERTY, memberName);
            }
        }

        private void AddOutputVariableDataTargetBlock(GenerationInfo generationInfo, IConnectionBlock block, ComponentIdentity compId, string memberName, VariableInfo varInfo, ref List<IConnectionBlock> outputBlocks)
		{
            // If we don't have a Variable Id, look it up temporarily for use in this recording.
            if (ComponentIdentity.IsNullOrEmpty(varInfo.VariableId))
            {
                varInfo = mVariableInfoService.GetVariableInfoFromName(varInfo.Name);
            }

            //create variable for each output param
            var stepRight = Convert.ToInt16(block.Right + 50);
            var stepBottom = Convert.ToInt16(block.Bottom + 50);
            var newOutputBlock = generationInfo.BlockCreator.CreateVariableBlock(stepRight, stepBottom, varInfo.VariableId, varInfo.Name, varInfo.Type, VALUE_PROPERTY);
            if (newOutputBlock != null)
            { 
                outputBlocks.Add(newOutputBlock);
                // Data flows from the block's member into the variable's VALUE_PROPERTY, which is
                // the reverse of the input variant.
                generationInfo.BlockCreator.CreateDataLink(block as IDataBlock, newOutputBlock as IDataBlock, memberName, VALUE_PROPERTY);
            }
		}

		/// <summary>
		/// Copies a value from another control: reads that control's value member through a
		/// property block and links it into the target member. Throws when the source component id
		/// is not in the component dictionary. The source control's application is added as a
		/// dependency too.
		/// </summary>
		private void AddCopyFromControlSourceBlock(GenerationInfo generationInfo, IConnectionBlock copyToBlock, IRecordableApplication copySourceApplication, InputInfo inputInfo, string copyDestMemberName, List<IConnectionBlock> inputBlocks)
		{
			//create property block for the source and add it to the list of blocks
			var stepRight = Convert.ToInt16(copyToBlock.Right + 50);
			var stepBottom = Convert.ToInt16(copyToBlock.Bottom + 50);

			IComponent copyFromComponent;
			if (!mComponentDictionary.TryGet(inputInfo.SelectedTarget.TargetComponentId, out copyFromComponent))
			{
				throw new ApplicationException($"Unable to get component with Id: {inputInfo.SelectedTarget.TargetComponentId}");
			}
			// The recording application decides which member of the source component holds its
			// value.
			var valueMemberInfo = copySourceApplication.GetValueMember(copyFromComponent);
			AddApplication(inputInfo.SelectedTarget.TargetComponentId, generationInfo);

			var newInputBlock = generationInfo.BlockCreator.CreatePropertyBlock(stepRight, stepBottom, inputInfo.SelectedTarget.TargetComponentId, valueMemberInfo.Name);

			inputBlocks.Add(newInputBlock);
			generationInfo.BlockCreator.CreateDataLink(newInputBlock as IDataBlock, copyToBlock as IDataBlock, valueMemberInfo.Name, copyDestMemberName);
		}

		void AddAutomation(ComponentIdentity automationId, GenerationInfo generationInfo)
		{
			// The other automation is added as a dependency without first checking whether it is
			// already used.
			mDesignComponentDependenciesService.AddDependencies(generationInfo.Automator, new[] { automationId.ToString() });
		}

        void AddApplication(ComponentIdentity controlId, GenerationInfo generationInfo)
        {
            // Maps a control id to its design component id, and that id is what the automation
            // records as a dependency.
            ComponentIdentity applicationId = mComponentInfo.GetDesignComponentId(controlId);
            if (!mDesignComponentDependenciesService.IsDependencyUsed(generationInfo.Automator, applicationId.ToString()))
            {
                mDesignComponentDependenciesService.AddDependencies(generationInfo.Automator, new[] { applicationId.ToString() });
            }
        }

        private bool HasOutParam(Step step)
        {
            // Property steps have no MethodInfo, so they always report false.
            var methodInfo = step.MemberData.MemberInfo as System.Reflection.MethodInfo;

            if (methodInfo != null)
                return methodInfo.GetParameters().Any(parameter => parameter.IsOut);
            else
                return false;
        }

        /// <summary>
        /// Holds the designer services and the changing entry and exit block state for one
        /// generation call. InitializeAutomation sets EntryPointBlock and TempExitPointBlock, and
        /// the wiring helpers read them. BlockCreator comes from the designer host and
        /// AutomationDesigner from the automator's site, though both are requested as
        /// IAutomationDesigner.
        /// </summary>
        protected internal class GenerationInfo
        {
            public ComponentIdentity AutomationId { get; }
            public IConnectionBlock EntryPointBlock { get; set; }
            public IConnectionBlock TempExitPointBlock { get; set; }
            public IAutomationDesigner BlockCreator { get; }
            public IAutomator Automator { get; }
            public IAutomationDesigner AutomationDesigner { get; }
            public IAutomationView AutomationDesignerWindow { get; }
            public IDesignerHost DesignerHost { get; }

            public GenerationInfo(IDesignerHost designerHost, ComponentIdentity automationId)
            {
                if (ComponentIdentity.IsNullOrEmpty(automationId))
                    throw new ArgumentNullException("automationId");

                this.AutomationId = automationId;
                this.DesignerHost = designerHost ?? throw new ArgumentNullException("designerHost");
                // The designer's root component must be an automator, because dependencies, exit
                // point checks and designer services all go through it.
                this.Automator = designerHost.RootComponent as IAutomator;
                if (this.Automator == null)
                    throw new ApplicationException("DesignerHost.RootComponent is not of type IAutomator.");

                this.AutomationDesigner = this.Automator.Site.GetService<IAutomationDesigner>(true);
                if (this.AutomationDesigner == null)
                    throw new ApplicationException("Automator does not have an AutomationDesigner");

                this.AutomationDesignerWindow = this.Automator.Site.GetService<IAutomationView>(true);
                this.BlockCreator = designerHost.GetService<IAutomationDesigner>(true);
            }
        }
	}
}
