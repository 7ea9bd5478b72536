/*
 * Connects a TableView to the automation flow as a loop block. Its body fittings are built from
 * the TableView instance in a fixed order: a RowYielded execution output, one data fitting per
 * dynamic row property, a Break fitting tied to BreakLoop and LoopBroken, and a Completed output.
 * Executing the block hands the pushed output links to TableView.DoLoop, and each data fitting's
 * value is read from the current row through GetDataValue. A member change service, subscribed in
 * Initialize and released in Dispose, keeps the data fittings in step as row properties are added
 * or removed.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing.Design;
using System.Reflection;

using RaltaRix.Reflection;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.TypeManagement;
using RaltaRix.ComponentModel;

using DynamicPropertyDescriptor = System.ComponentModel.PropertyDescriptor;
using Descriptor = RaltaRix.ComponentModel.Descriptor;
using NativeTraceSource = System.Diagnostics.TraceSource;

namespace RaltaRix.Controls.Data
{
	#region TableViewLoop
	[Serializable, ToolboxItem(false)]
	public class TableViewLoop : ConnectableWorker
    {
		#region Private Fields ....................................................
		/// <summary>
		/// Kept so that MemberAdded can insert new data fittings just before it, preserving the
		/// order built by CreateDataFittings.
		/// </summary>
		private ExecutionFitting mBreakFitting;
		/// <summary>
		/// Held so that Dispose can detach the same handlers Initialize attached; null when the
		/// service is not available.
		/// </summary>
		private IMemberChangeService mMemberChangeService;
		#endregion //Private Fields

		#region Ctor, Dispose .....................................................

		public TableViewLoop()
		{
			// Only allow user connections from the custom fittings (not the bodyhost's NullFitting)
			PushingDisabled = true;
		}

		/// <summary>
		/// Releases the unmanaged resources used by the TableViewLoop and optionally
		/// releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; 
		/// false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// Handlers are removed only when disposing managed state, and the field is cleared so
			// that a second Dispose skips this block.
			if(disposing && mMemberChangeService != null)
			{
				mMemberChangeService.MemberAdded -= new EventHandler<MemberEventArgs>(memberChangeService_MemberAdded);
				mMemberChangeService.MemberRemoved -= new EventHandler<MemberEventArgs>(memberChangeService_MemberRemoved);
				mMemberChangeService = null;
			}
			base.Dispose(disposing);
		}
		#endregion //Ctor, Dispose

		#region Properties ........................................................

		/// <summary>
		/// Gets a name used for display purposes only.  This value does not get serialized, but is preserved in the design-time environment.
		/// </summary>
		/// <value>The name used for display purposes only.</value>
		/// <example>
		/// This example shows a publicly exposed read-only
		/// property that returns the displayname.
		/// <code>
		/// 
		/// [Browsable(false)]
		/// public override string DisplayName
		/// {
		///     get{return "MyCustomConnectable";}
		/// }
		/// 
		/// </code>
		/// </example>
		[Browsable(false)]
		public override string DisplayName
		{
			get{ return "Loop"; }
		}

		/// <summary>
		/// Gets the instance of the RaltaRix.Controls.Data.TableViewLoop as a
		/// RaltaRix.Controls.Data.TableView object.
		/// </summary>
		/// <value>The RaltaRix.Controls.Data.TableViewLoop object represented as a
		/// RaltaRix.Controls.Data.TableView type.</value>
		[Browsable(false)]
		public TableView TableView
		{
			get 
			{
				// Resolved on every access, not cached; anything other than a TableView, including
				// null, throws InvalidCastException.
				TableView	table = GetInstance(null) as TableView;
				if(table == null)
					throw new InvalidCastException("TableViewLoop.Instance must be of type TableView.");
				return table;
			}
		}
		#endregion //Properties

		#region Override Methods ..................................................

		/// <summary>
		/// Receives a <see cref="System.IServiceProvider"/> that provides a container for component. 
		/// </summary>
		/// <param name="serviceProvider"> The <see cref="IServiceProvider"/>
		/// service obtained from the containing <see cref="System.ComponentModel.IContainer"/>.</param>
		/// <param name="initialCreate">true if the component was 
		/// created by the user's explicit action.  Set to false
		/// if the component is being added via the Deserializer.</param>
		/// <exception cref="System.ArgumentNullException">serviceProvider is null</exception>
		protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
		{
			base.Initialize(serviceProvider, initialCreate);  // always invoke the base

			// The service is optional: without it, the fittings stay as CreateDataFittings built
			// them.
			mMemberChangeService = serviceProvider.GetService(typeof(IMemberChangeService)) as IMemberChangeService;
			if(mMemberChangeService != null)
			{
				mMemberChangeService.MemberAdded += new EventHandler<MemberEventArgs>(memberChangeService_MemberAdded);
				mMemberChangeService.MemberRemoved += new EventHandler<MemberEventArgs>(memberChangeService_MemberRemoved);
			}
		}

		/// <summary>
		/// Provides functionality for CreateDataFittings() that allows derived child classes
		/// to inject new fittings on the fly.
		/// </summary>
		/// <remarks>
		/// A good example of injecting a <see cref="DataFitting"/> at this point is in 
		/// <see cref="TableViewLoop"/>, where the members of the
		/// <see cref="TableView"/> cannot be determined until runtime.
		/// </remarks>
		protected override void CreateDataFittings()
		{
			// Rebuilt from scratch each time, so the list always reflects the instance's current
			// dynamic properties. A null instance throws CannotResolveComponentIdException with
			// this block's UniqueId.
			BodyFittings.Clear();
			object instance = GetInstance(null);
			if(instance == null)
				throw new CannotResolveComponentIdException(UniqueId);
			EventInfo outMember = Reflector.GetEvent("RowYielded", instance);
			// RowYielded and Completed are built with an empty component identity and no method;
			// Break is the only fitting built with a method (BreakLoop) as well as an event
			// (LoopBroken).
			BodyFittings.Add(new ExecutionFitting("RowYielded", ComponentIdentity.Empty, null, InstanceUniqueId, outMember, Site));
			
			// Row columns come from the instance's dynamic properties, and their fittings sit
			// between RowYielded and Break; MemberAdded relies on that position.
			foreach(PropertyInfo rowProperty in Reflector.GetDynamicProperties(instance))
			{
				BodyFittings.Add(new DataFitting(InstanceUniqueId, rowProperty, Site));
			}

			MethodInfo breakMethod = Reflector.GetMethod("BreakLoop", instance);
			outMember = Reflector.GetEvent("LoopBroken", instance);
			mBreakFitting = new ExecutionFitting("Break", InstanceUniqueId, breakMethod, InstanceUniqueId, outMember, Site);
			BodyFittings.Add(mBreakFitting);

			outMember = Reflector.GetEvent("LoopCompleted", instance);
			BodyFittings.Add(new ExecutionFitting("Completed", ComponentIdentity.Empty, null, InstanceUniqueId, outMember, Site));
		}
		
		/// <summary>
		/// Called by the derived class, this method provides an opportunity to do
		/// some work when a chained method has been invoked.  
		/// </summary>
		/// <param name="instance">The instance of the RaltaRix.Controls.Data.TableViewLoop</param>
		/// <param name="inputValueHash">Hashtable of input values.</param>
		/// <param name="outputValueHash">Hashtable of output values.</param>
		/// <param name="e">RaltaRix.Automation.ExecutionEventArgs</param>
		/// <exception cref="System.ArgumentNullException">instance is null.</exception>
		/// <exception cref="System.InvalidCastException">Instance is not of type TableView</exception>
        protected override void DoCustomWork(object instance, System.Collections.Hashtable inputValueHash, System.Collections.Hashtable outputValueHash, RaltaRix.Automation.ExecutionEventArgs e)
        {
			// Both checks throw before DoLoop is reached, so DoLoop always receives a TableView,
			// along with the pushed output links and the execution arguments.
			if(instance == null)
				throw new ArgumentNullException("instance");
			TableView tableView = instance as TableView;
			if(tableView == null)
				throw new InvalidCastException("Instance must be of type TableView");
			tableView.DoLoop(base.OutputLinksToPush, e);
        }

        /// <summary>
        /// Gets the value of the data fitting by the custom fitting outName, i.e.
        /// using <see cref="RaltaRix.Controls.Data.TableView"/>GetValue method.
        /// </summary>
        /// <param name="outputName">The name of the fitting.</param>
        /// <param name="executionArgs">RaltaRix.Automation.ExecutionEventArgs</param>
        /// <returns>The value of the out-member referenced by the data fitting.</returns>
		public override object GetDataValue(string outputName, ExecutionEventArgs executionArgs)
		{
			// Reads the column named outputName from the row at the TableView's current LoopIndex;
			// the TableView property resolves and checks the instance on every call.
			return TableView.GetValue(TableView.LoopIndex, outputName);
		}

		#endregion //Override Methods

		private void memberChangeService_MemberAdded(object sender, MemberEventArgs e)
		{
			// Events for other components, and for members that are not properties, are ignored.
			if(e.InstanceUniqueId != InstanceUniqueId)
				return;

			if(e.MemberInfo.MemberType != MemberTypes.Property)
				return;
				
			// The insert position is taken before scanning: inserting at the Break fitting's index
			// puts the new fitting after the existing data fittings and before Break and
			// Completed.
			int			index = BodyFittings.IndexOf(mBreakFitting);

			bool		found = false;
			// Duplicate check: a property fitting on either side that belongs to this instance and
			// has the member's name means the fitting already exists, so nothing is added and no
			// change is announced.
			foreach(BaseFitting fitting in BodyFittings)
			{
				// Check containment
				if(fitting.InMember is PropertyInfo || fitting.OutMember is PropertyInfo)
				{
					if(fitting.InComponentId == e.InstanceUniqueId)
					{
						// Check name containment
						if(fitting.InMember.Name == e.MemberInfo.Name)
						{
							found = true;
							break;
						}
					}
					if(fitting.OutComponentId == e.InstanceUniqueId)
					{
						// Check name containment
						if(fitting.OutMember.Name == e.MemberInfo.Name)
						{
							found = true;
							break;
						}
					}
				}
			}
			
			if(!found)
			{
				// MemberType was checked to be Property, so the cast yields a PropertyInfo.
				BodyFittings.Insert(index, new DataFitting(InstanceUniqueId, e.MemberInfo as PropertyInfo, Site));
				FireFittingsChanged();
			}
		}
		
		private void memberChangeService_MemberRemoved(object sender, MemberEventArgs e)
		{
			if(e.InstanceUniqueId != InstanceUniqueId)
				return;

			if(e.MemberInfo.MemberType != MemberTypes.Property)
				return;
			
			// Looks up the fitting by the member's name, removes it, then notifies listeners; the
			// checks above let only property removals on this instance reach this point.
			BaseFitting fitting = BodyFittings.GetFitting(e.MemberInfo.Name);
			BodyFittings.Remove(fitting);
			FireFittingsChanged();
		}
	}
	#endregion //TableViewLoop
}
