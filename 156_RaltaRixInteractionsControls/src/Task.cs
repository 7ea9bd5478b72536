/*
 * Lets automation start a named task on the interaction host and react when that task starts or
 * completes. GetStartMethods publishes StartTask and StartTaskForKey as dynamic methods whose
 * parameters mirror this component's dynamic properties, and InvokeMethod routes those calls to
 * the host. After deserialization it subscribes to the host's TaskStarted and TaskCompleted events
 * and re-raises only those whose activity name matches its own. Property reads and writes go to
 * the host's task parameters for the current work item, which is found through the execution
 * tracker that OnInitializationComplete obtains, so those calls need initialization to have run
 * outside design mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using RaltaRix;
using RaltaRix.Configuration;
using RaltaRix.Reflection;
using RaltaRix.Diagnostics;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using RaltaRix.DynamicMembers;
using RaltaRix.Automation;
using RaltaRix.Design;

namespace RaltaRix.Interactions.Controls
{
	/// <summary>
	/// Exposes the TaskStarted and TaskCompleted events on an Activity.
	/// </summary>
	[ToolboxBitmapAttribute(typeof(RaltaRix.Interactions.Controls.Activity), "Task.bmp")]
	[ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
	public class Task: BaseActivity, IBeforeRaiseEvent
	{
		private const string TASK_ALIAS = "Task";
		private const string TASKS_ALIAS = "Tasks";
		/// <summary>
		/// InvokeMethod dispatches on these same strings, so a name published by GetStartMethods
		/// must match the one it compares against.
		/// </summary>
		private const string START_TASK_METHOD = "StartTask";
		private const string START_TASK_FOR_KEY_METHOD = "StartTaskForKey";
		private const string INTERACTION_KEY_PARAM = "interactionKey";
		/// <summary>
		/// Compared with MethodInfo.Name in ShouldRaiseEvent and GetInvocationList, so it must stay
		/// equal to the name of the OnTaskStarted handler.
		/// </summary>
		private const string TASK_STARTED_METHOD = "OnTaskStarted";
		private const string NO_INTERACTION_HOST_ERROR = "Do not have a reference to InteractionHost";

		/// <summary>
		/// Set only in OnInitializationComplete when sited outside design and build mode;
		/// GetCurrentWorkItemId uses it without a null check.
		/// </summary>
		private IExecutionTracker mExecutionTracker;

		/// <summary>
		/// Raised after a task has been started by invoking StartTask() or StartTaskForKey().
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
		public event EventHandler<ActivityEventArgs> TaskStarted;
		/// <summary>
		/// Raised after a task has been completed.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.PUBLIC)]
		public event EventHandler<ActivityEventArgs> TaskCompleted;

		/// <summary>
		/// Gets or sets the name of the task within the interaction definition.
		/// </summary>
		[DisplayName("TaskName")]
		public override string ActivityName
		{
			get { return base.ActivityName; }
			set { base.ActivityName = value; }
		}

		/// <summary>
		/// Implements BaseActivity.GetActivityAlias()
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.PROTECTED| MemberVisibilityLevel.INTERNAL)]
		public override string GetActivityAlias() 
		{
			return TASK_ALIAS;
		}
		/// <summary>
		/// Implements BaseActivity.GetActivitiesAlias()
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.PROTECTED| MemberVisibilityLevel.INTERNAL)]
		public override string GetActivitiesAlias()
		{
			return TASKS_ALIAS;
		}
		/// <summary>
		/// Implements BaseActivity.GetStartMethods()
		/// </summary>
		protected override IEnumerable<DynamicMethodInfo> GetStartMethods()
		{
			// Both signatures take every dynamic property as a parameter, in the order Reflector
			// returns them. StartTaskForKey shifts them by one to put interactionKey first: with
			// properties A and B, StartTask gets A at 0 and B at 1, while StartTaskForKey gets
			// interactionKey at 0, A at 1 and B at 2.
			List<DynamicMethodInfo> methods = new List<DynamicMethodInfo>();
			List<DynamicParameterInfo> parameters = new List<DynamicParameterInfo>();

			//StartTask()
			int paramPos = 0;
			foreach (System.Reflection.PropertyInfo prop in Reflector.GetDynamicProperties(this))
			{
				parameters.Add(new DynamicParameterInfo(prop.Name, prop.PropertyType,
					true /* Dynamic */, false /* Array */, paramPos));
				++paramPos;
			}

			methods.Add(new DynamicMethodInfo(START_TASK_METHOD, parameters.ToArray(), typeof(int), MemberVisibilityLevel.PUBLIC));
			// The list is reused for the second signature; ToArray already copied the StartTask
			// parameters, so clearing does not affect them.
			parameters.Clear();


			//StartTaskForKey()
			parameters.Add(new DynamicParameterInfo(INTERACTION_KEY_PARAM, typeof(string),
				true /* Dynamic */, false /* Array */, 0));

			paramPos = 1;
			foreach (System.Reflection.PropertyInfo prop in Reflector.GetDynamicProperties(this))
			{
				parameters.Add(new DynamicParameterInfo(prop.Name, prop.PropertyType,
						true /* Dynamic */, false /* Array */, paramPos));
				++paramPos;
			}

			methods.Add(new DynamicMethodInfo(START_TASK_FOR_KEY_METHOD, parameters.ToArray(), typeof(int), MemberVisibilityLevel.PUBLIC));

			return methods;
		}
		/// <summary>
		/// Handles the interaction host's TaskCompleted event and re-raises it for this task.
		/// </summary>
		protected void OnTaskCompleted(object sender, ActivityEventArgs e)
		{
			// The host raises this for every task, so the name check drops events for other tasks;
			// nothing is done when there are no subscribers.
			if (TaskCompleted == null) return;

			//this must be the target task
			if (ActivityName != e.GetActivityName()) return;

			TaskCompleted(this, e);
		}
		/// <summary>
		/// Handles the interaction host's TaskStarted event and re-raises it for this task.
		/// </summary>
		protected void OnTaskStarted(object sender, ActivityEventArgs e)
		{
			if (TaskStarted == null) return;

			//this must be the target task
			if (ActivityName != e.GetActivityName()) return;

			TaskStarted(this, e);
		}
		/// <summary>
		/// Implements BaseActivity.InvokeMethod()
		/// </summary>
		protected override object InvokeMethod(object interactionKey, string methodName,
			Dictionary<string, object> valueFromParamName, int maxExecutionTime)
		{
			if (methodName == START_TASK_METHOD)
			{
				if (mInteractionHost == null)
				{
					throw new ApplicationException(NO_INTERACTION_HOST_ERROR);
				}
				// The dictionary maps dynamic parameter names to the supplied values, and the
				// host's result becomes the method result, declared as int in GetStartMethods.
				return mInteractionHost.StartTask(ActivityName, valueFromParamName);
			}
			else if (methodName == START_TASK_FOR_KEY_METHOD)
			{
				if (mInteractionHost == null)
				{
					throw new ApplicationException(NO_INTERACTION_HOST_ERROR);
				}
				// Same call as StartTask, with interactionKey passed on to the host as well.
				return mInteractionHost.StartTask(ActivityName, 
					valueFromParamName, interactionKey);
			}

			//Unexpected method - should never get here unless the activity definition is inconsistent with this type
			throw new ApplicationException("Unexpected method name: " + methodName);
		}
		/// <summary>
		/// Implements BaseActivity.AddListParamValues()
		/// </summary>
		protected override void AddListParamValues(string listParamName, Dictionary<string, object> valueFromParamName)
		{
			// Returns before the host check, so a missing host only throws when a work item is in
			// context.
			int workItemId = 0;
			if (!GetCurrentWorkItemId(out workItemId))
			{
				//not working item is available
				return;
			}

			if (mInteractionHost == null)
			{
				throw new ApplicationException(NO_INTERACTION_HOST_ERROR);
			}

			//get the workItemId from the thread static originating eventargs
			mInteractionHost.AddTaskListParamValues(workItemId, listParamName, valueFromParamName);
		}
		/// <summary>
		/// A utility method to look up the current executing context's InitiatingEventArgs.WorkItemId.
		/// </summary>
		protected bool GetCurrentWorkItemId(out int workItemId)
		{
			// -1 is left on failure; callers rely on the returned bool, not on this value.
			workItemId = -1;

			ExecutionEventArgs eea = mExecutionTracker.GetCurrentExecutionContext();
			if (eea == null)
			{
				Diagnostic.TraceWarning(TraceCategory.INTERACTION_HOST,
					"Task.GetProperty called from a point where the Task has no execution context.");
				return false;
			}
			// Only initiating args of type ActivityEventArgs carry a WorkItemId, so any other
			// initiating event yields false.
			ActivityEventArgs aea = eea.InnerMostArgs.InitiatingEventArgs as ActivityEventArgs;

			if (aea == null)
			{
				Diagnostic.TraceWarning(TraceCategory.INTERACTION_HOST,
					"Task.GetProperty called from from a point that was not initiated by ActivityEventArgs");
				return false;
			}
			workItemId = aea.WorkItemId;
			return true;
		}
		/// <summary>
		/// Implements BaseActivity.GetPropertyValue()
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.PROTECTED)]
		public override object GetPropertyValue(string propertyName, string source)
		{
			// A null result can mean either that no work item is in context or that the stored
			// value is null.
			int workItemId = 0;
			if (!GetCurrentWorkItemId(out workItemId))
			{
				//not working item is available
				return null;
			}

			if (mInteractionHost == null)
			{
				throw new ApplicationException(NO_INTERACTION_HOST_ERROR);
			}

			//get the workItemId from the thread static originating eventargs
			return mInteractionHost.GetTaskParamValue<object>(workItemId, propertyName);
		}
		/// <summary>
		/// Implements BaseActivity.SetPropertyValue()
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.PROTECTED)]
		public override void SetPropertyValue(string propertyName, object newValue, string source)
		{
			// With no work item in context the new value is dropped without an error.
			int workItemId = 0;
			if (!GetCurrentWorkItemId(out workItemId))
			{
				//not working item is available
				return;
			}

			if (mInteractionHost == null)
			{
				throw new ApplicationException(NO_INTERACTION_HOST_ERROR);
			}

			//get the workItemId from the thread static originating eventargs
			mInteractionHost.SetTaskParamValue(workItemId, propertyName, newValue);
		}
		/// <summary>
		/// Called by the Serialization framework after the component has been self-deserialized.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.PROTECTED)]
		public override void OnDeserializationComplete(object sender)
		{
			base.OnDeserializationComplete(sender);

			// Without a host reference nothing is subscribed, and TaskStarted and TaskCompleted
			// are never raised.
			if (mInteractionHost != null)
			{
				mInteractionHost.TaskStarted += new EventHandler<ActivityEventArgs>(OnTaskStarted);
				mInteractionHost.TaskCompleted += new EventHandler<ActivityEventArgs>(OnTaskCompleted);
			}
		}
		/// <summary>
		/// Called by the Iinitialization framework after the component has been siting and initialization complete.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.PROTECTED)]
		public override void OnInitializationComplete(object sender)
		{
			base.OnInitializationComplete(sender);

			//if not in design mode
			if (Site != null && !ComponentSite.InBuildMode(this) && !Site.DesignMode)
			{
				// Failing here surfaces a missing tracker at initialization rather than at the
				// first property access.
				mExecutionTracker = Site.GetService(typeof(IExecutionTracker)) as IExecutionTracker;
				if (mExecutionTracker == null)
				{
					throw new ServiceNotAvailableException(typeof(IExecutionTracker));
				}
			}
		}
		/// <summary>
		/// Implements IBeforeRaiseEvent.ShouldRaiseEvent()
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.PROTECTED)]
		public bool ShouldRaiseEvent(System.Reflection.MethodInfo methodInfo, EventArgs args)
		{
			// Only the OnTaskStarted handler is filtered; every other handler is always raised.
			// For it, the event needs a subscriber and the args must name this task, so a
			// TaskStarted for another task is suppressed.
			if (methodInfo.Name != TASK_STARTED_METHOD)
			{
				//allow it
				return true;
			}

			//no one is interrested in TaskSTarted
			if (TaskStarted == null) return false;

			//only task started
			if (((ActivityEventArgs)args).GetActivityName() != ActivityName) return false;

			return true;
		}
		/// <summary>
		/// Implements IBeforeRaiseEvent.GetInvocationList()
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.PROTECTED)]
		public ICollection<Delegate> GetInvocationList(string eventHandlerName)
		{ 
			// TaskStarted is not null-checked here, so a request for OnTaskStarted expects at
			// least one subscriber; any other name yields an empty array.
			if (eventHandlerName == TASK_STARTED_METHOD)
			{
				return TaskStarted.GetInvocationList();
			}
			return new Delegate[0];
		}
	}
}
