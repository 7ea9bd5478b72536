/*
 * Checks a project's automations for blocks that point at components which are out of scope or not
 * bound to an instance. Each problem is reported as an error task in the component task service
 * under the AutomationValidation topic. The constructor resolves the four services it needs and
 * throws if any is missing. ValidateProjectAutomations runs ValidateAutomation on every valid
 * Automator item. ValidateAutomation first clears the old tasks of every block, then inspects each
 * ConnectableHost block, whether it is a live host or a ComponentTypeInfo placeholder. For unbound
 * blocks CheckUnboundProjectReference is tried first, and every task opens its solution item when
 * navigated.
 */
using System;
using System.Windows.Forms;

using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;

using Northwoods.Go;

using RaltaRix;
using RaltaRix.Serialization;
using RaltaRix.Solution;
using RaltaRix.Utils;
using RaltaRix.Diagnostics;
using RaltaRix.Reflection;
using RaltaRix.Design;

namespace RaltaRix.Automation.Design.Validators
{
	public class AutomationValidator
	{
        /// <summary>
        /// Message formats for the tasks: {0} is the component's display name and {1} the missing
        /// reference's assembly name.
        /// </summary>
        private const string COMPONENT_OUT_OF_SCOPE_MSG_FMT = "Component '{0}' is out of scope.";
        private const string COMPONENT_UNBOUND_MSG_FMT = "Component '{0}' is not bound to an instance.";
		private const string COMPONENT_UNBOUND_REFERENCE_MSG_FMT = "Component '{0}' is not bound to an instance due to missing project reference '{1}'";
		private const ComponentTaskTopic TASK_TOPIC = ComponentTaskTopic.AutomationValidation;
		private readonly IServiceProvider mServiceProvider;
		private readonly IComponentIndexService mComponentIndexService;
		private readonly IComponentTaskService mComponentTaskService;
		private readonly ISolutionService mSolutionService;
		private readonly ITypeResolutionService mTypeResolutionService;
		
		/// <summary>
		/// Throws ServiceNotAvailableException for the first of the index, task, solution or type
		/// resolution services the provider does not supply, so a constructed validator always
		/// holds all four.
		/// </summary>
		public AutomationValidator(IServiceProvider serviceProvider)
		{
			mServiceProvider = serviceProvider;
			mComponentIndexService = mServiceProvider.GetService(typeof(IComponentIndexService)) as IComponentIndexService;
			if (mComponentIndexService == null)
			{
				throw new ServiceNotAvailableException(typeof(IComponentIndexService));
			}
			mComponentTaskService = mServiceProvider.GetService(typeof(IComponentTaskService)) as IComponentTaskService;
			if (mComponentTaskService == null)
			{
				throw new ServiceNotAvailableException(typeof(IComponentTaskService));
			}
			mSolutionService = mServiceProvider.GetService(typeof(ISolutionService)) as ISolutionService;
			if (mSolutionService == null)
			{
				throw new ServiceNotAvailableException(typeof(ISolutionService));
			}
			mTypeResolutionService = mServiceProvider.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
			if (mTypeResolutionService == null)
			{
				throw new ServiceNotAvailableException(typeof(ITypeResolutionService));
			}
		}

		public bool ValidateProjectAutomations(IProject project, ISolutionItemCollection<IDesignComponentSolutionItem> solutionItems)
		{
			// Starts true and turns false if any automation fails; the loop never stops early, so
			// every automation gets its tasks refreshed.
			bool result = true;
			foreach(IDesignComponentSolutionItem item in solutionItems)
			{
				// Items that are invalid or not of type Automator, and ids with no
				// IDesignComponent instance in the index, are skipped and do not affect the
				// result.
				if(item.IsValid && item.ComponentType == typeof(Automator))
				{
					IDesignComponent automation = mComponentIndexService.GetInstance(item.Id) as IDesignComponent;
					if(automation != null)
					{
						bool isValidAutomation = ValidateAutomation(project, solutionItems, automation);
						if(!isValidAutomation)
							result = false;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Builds the display name used in messages: the text after the last dot in angle brackets,
		/// followed by the details. For example, "Lib.Widgets.Pump" with ".Start" gives
		/// "&lt;Pump&gt;.Start". A name with no dot or ending in a dot is kept whole, and null
		/// details add nothing.
		/// </summary>
		static string GetComponentName(string componentName, string componentDetails)
		{
			string name = componentName;

			if (!String.IsNullOrEmpty(componentName))
			{
				int lastDot = componentName.LastIndexOf(".");
				if (lastDot != -1 && lastDot != componentName.Length - 1)
				{
					name = componentName.Substring(lastDot + 1);
				}
			}

			string details = componentDetails;
			if (!String.IsNullOrEmpty(componentDetails))
			{
				details = componentDetails;
			}

			return String.Format("<{0}>{1}", name, details);
		}
		
		public bool ValidateAutomation(IProject project, ISolutionItemCollection<IDesignComponentSolutionItem> solutionItems, IDesignComponent automation)
		{
			// Returns true when nothing was reported; an automation that is null or has no site is
			// not inspected and counts as valid.
			bool result = true;
			try{
				if(automation != null && automation.Site != null)
				{
					ComponentIdentity automationId = automation.UniqueId;
					IProject projectToUse = project;
					// Without a project, the project of the automation's own solution item is used
					// for the reference check; if no item is found it stays null.
					if(project == null)
					{
						IDesignComponentSolutionItem item = mSolutionService.GetItemForDesignComponentId(automationId);
						if(item != null)
							projectToUse = item.Project;
					}
					// Stale tasks are cleared for every block before any new ones are added, so
					// blocks that now pass lose their old errors.
					foreach(IComponent component in automation.Site.Container.Components)
					{
						ComponentIdentity blockIdentity = ExtendedProperty.GetUniqueId(component);
						mComponentTaskService.ClearTasks(blockIdentity);
					}

					//Validate by block identity
					foreach(IComponent component in automation.Site.Container.Components)
					{
						string instanceTypeName;
						string componentName;
						string memberDetails;
						ComponentIdentity blockIdentity = ExtendedProperty.GetUniqueId(component);
						// A ComponentTypeInfo stands for a host whose details live in extended
						// metadata. Its InstanceUniqueId names the component it should be bound
						// to, and an empty id skips all checks for that block.
						if (component is ComponentTypeInfo)
						{
							ComponentTypeInfo tempInfo = component as ComponentTypeInfo;
							bool isConnectableHostInstance = tempInfo.Type.IsSubclassOf(typeof(ConnectableHost));
							if (isConnectableHostInstance)
							{
								instanceTypeName = tempInfo.GetExtendedMetaData("InstanceTypeName") as string;
								componentName = tempInfo.GetExtendedMetaData("ComponentName") as string;
								memberDetails = tempInfo.GetExtendedMetaData("MemberDetails") as string;
								ComponentIdentity instanceId = tempInfo.GetExtendedMetaData("InstanceUniqueId") as ComponentIdentity;
								if(!ComponentIdentity.Empty.Equals(instanceId))
								{
									IComponent instanceComponent = mComponentIndexService.GetInstance(instanceId);
                                    
									if(instanceComponent != null)
									{
										// When the bound instance is sited, its site name replaces
										// the metadata type name in the out-of-scope message.
										if(instanceComponent.Site != null)
											instanceTypeName = instanceComponent.Site.Name;
										if(ConnectableHost.IsOutOfScope(tempInfo))
										{
											result = false;
											string categoryText = string.Format(COMPONENT_OUT_OF_SCOPE_MSG_FMT, instanceTypeName);
											mComponentTaskService.AddTask(TaskListCategory.Error, automationId, blockIdentity, categoryText, TASK_TOPIC, new TaskListNavigationEventHandler(OnTaskNavigation));
										}

										// A block can get both an out-of-scope task and an unbound
										// task.
										if (!ConnectableHost.IsBoundToInstance(tempInfo))
										{
											result = false;
											//Determine if reference is missing before adding component unbound error message
											bool missingReference = CheckUnboundProjectReference(projectToUse, automationId, blockIdentity, instanceId, componentName, memberDetails);
											if(!missingReference)
											{
												string categoryText = string.Format(COMPONENT_UNBOUND_MSG_FMT, GetComponentName(componentName, memberDetails));
												mComponentTaskService.AddTask(TaskListCategory.Error, automationId, blockIdentity, categoryText, TASK_TOPIC, new TaskListNavigationEventHandler(OnTaskNavigation));
											}
										}
									}
									else
									{
										// An instance id that the index cannot resolve is reported
										// as unbound, without the out-of-scope check.
										result = false;
										//Determine if reference is missing before adding component unbound error message
										bool missingReference = CheckUnboundProjectReference(projectToUse, automationId, blockIdentity, instanceId, componentName, memberDetails);
										if(!missingReference)
										{
											string categoryText = string.Format(COMPONENT_UNBOUND_MSG_FMT, GetComponentName(componentName, memberDetails));
											mComponentTaskService.AddTask(TaskListCategory.Error, automationId, blockIdentity, categoryText, TASK_TOPIC, new TaskListNavigationEventHandler(OnTaskNavigation));
										}
									}
								}
							}
						}
						else
						{
							// Live hosts expose the same values as properties; the scope and
							// binding checks mirror the placeholder path above.
							Type instanceType = component.GetType();
							bool isConnectableHostInstance = instanceType.IsSubclassOf(typeof(ConnectableHost));
							if (isConnectableHostInstance)
							{
								ConnectableHost connectableHost = component as ConnectableHost;
								if(connectableHost != null)
								{
									instanceTypeName = connectableHost.InstanceTypeName;
									memberDetails = connectableHost.MemberDetails;
									componentName = connectableHost.ComponentName;
									if(ConnectableHost.IsOutOfScope(connectableHost))
									{
										result = false;
										string categoryText = string.Format(COMPONENT_OUT_OF_SCOPE_MSG_FMT, instanceTypeName);
										mComponentTaskService.AddTask(TaskListCategory.Error, automationId, blockIdentity, categoryText, TASK_TOPIC, new TaskListNavigationEventHandler(OnTaskNavigation));
									}
									if(!connectableHost.BoundToInstance)
									{
										result = false;
										//Determine if reference is missing before adding component unbound error message
										bool missingReference = CheckUnboundProjectReference(projectToUse, automationId, blockIdentity, connectableHost.InstanceUniqueId, componentName, memberDetails);
										if(!missingReference)
										{
											string categoryText = string.Format(COMPONENT_UNBOUND_MSG_FMT, GetComponentName(componentName, memberDetails));
											mComponentTaskService.AddTask(TaskListCategory.Error, automationId, blockIdentity, categoryText, TASK_TOPIC, new TaskListNavigationEventHandler(OnTaskNavigation));
										}
									}
								}
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				// Any exception is published and the result reached so far is returned; tasks
				// added before it stay in place.
				Diagnostic.PublishException(ex, null);
			}
			return result;
		}

		/// <summary>
		/// Returns true when ImportedTypeHelper finds an import for the component's identity, after
		/// adding a task that names the missing assembly; the caller then skips its generic unbound
		/// message. The caller passes the project as the service provider.
		/// </summary>
		private bool CheckUnboundProjectReference(IServiceProvider serviceProvider, ComponentIdentity automationId, ComponentIdentity blockIdentity, 
			ComponentIdentity componentIdentity, string descriptiveName, string details)
		{
			bool missingReferences = false;
			ReferenceInfo refInfo;
			ImportInfo importInfo;
			if (ImportedTypeHelper.FindComponentImport(serviceProvider, componentIdentity, out refInfo, out importInfo))
			{
				missingReferences = true;
				string refName = refInfo.AssemblyName.Name;
				string instanceName = descriptiveName;
				// The placeholder "<No Instance>" is replaced by the import's name so the message
				// identifies the component.
				if (descriptiveName.Equals("<No Instance>"))
				{
					instanceName = importInfo.Name;
				}
				string categoryText = string.Format(COMPONENT_UNBOUND_REFERENCE_MSG_FMT, GetComponentName(instanceName, details), refName);
				mComponentTaskService.AddTask(TaskListCategory.Error, automationId, blockIdentity, categoryText, TASK_TOPIC, new TaskListNavigationEventHandler(OnTaskNavigation));
			}
				
			return missingReferences;
		}

		/// <summary>
		/// Opens the task's solution item when the event carries a task, a designer shell service
		/// is available and the item is a design component item; otherwise it does nothing.
		/// </summary>
		internal static void OnTaskNavigation(object sender, TaskListNavigationEventArgs args)
		{
			if(args != null && args.Task != null)
			{
				IDesignerShell designerShell = args.ServiceProvider.GetService(typeof(IDesignerShell)) as IDesignerShell;
				if(designerShell != null)
				{
					IDesignComponentSolutionItem item = args.Task.SolutionItem as IDesignComponentSolutionItem;
					if(item != null)
					{
						item.Open();
					}
				}
			}
		}
    }
}
