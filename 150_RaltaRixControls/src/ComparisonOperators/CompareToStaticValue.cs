/*
 * Base for blocks that test one connected value against a value fixed at design time. Initialize
 * restores the operand type from its saved name and the static value from its saved text. Each
 * execution then reads FirstValue from the inputs, passes both values to the derived DoComparison,
 * and raises exactly one of SolvedTrue or SolvedFalse. Derived classes supply only BlockText and
 * DoComparison, and numeric ones can use SafeConvertToDouble.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;

using RaltaRix.Automation;
using RaltaRix.Diagnostics;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using RaltaRix.Serialization;
using RaltaRix.ComponentModel;

namespace RaltaRix.Controls.ComparisonOperators
{
	/// <summary>
	/// Base class for static value comparisons, i.e. EqualTo.
	/// </summary>
	[ToolboxItem(true)]
	[ObjectExplorer(false)]
	[ConnectionBlock("RaltaRix.Controls.Design.ConnectionBlocks.ComparisonBlock", "RaltaRix.Controls.Design")]
	[Scope(ConnectableScope.Local, true)]
	public abstract class CompareToStaticValue : ConnectableWorker
	{
		#region Events ............................................................

		/// <summary>
		/// Occurs when [solved true].
		/// </summary>
		public event ExecutionEventHandler SolvedTrue;
		/// <summary>
		/// Occurs when [solved false].
		/// </summary>
		public event ExecutionEventHandler SolvedFalse;

		#endregion

		#region Properties ........................................................

		/// <summary>
		/// Gets or sets the first value.
		/// </summary>
		/// <value>The first value.</value>
		[SingleInput()]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual object FirstValue 
		{ 
			get { return mFirstValue; }
			set { mFirstValue = value; }  
		}

		/// <summary>
		/// Gets or sets the second value to compare to <see
		/// cref="FirstValue"/> to determine equality, inequality,
		/// etc.
		/// </summary>
		/// <value>The second value to compare to <see cref="FirstValue"/>.</value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object SecondValue 
		{ 
			get { return mSecondValue; }
			set { mSecondValue = value; }  
		}

		/// <summary>
		/// Gets or sets the name of the operand type.
		/// </summary>
		/// <value>The name of the operand type.</value>
		public string OperandTypeName
		{
			// The getter always reports the current OperandType, while the setter only records a
			// name. Initialize resolves that name into OperandType, so a value set here shows up
			// in the getter only after Initialize.
			get { return mOperandType.FullName; }
			set { mOperandTypeName = value; }
		}

		/// <summary>
		/// Gets or sets the second value text.
		/// </summary>
		/// <value>The second value text.</value>
		public string SecondValueText
		{
			get
			{
				// Text is rendered from the stored value with the operand type's converter and the
				// invariant culture; for example, an int SecondValue of 5 gives "5". A null value,
				// or a type without a string converter, gives an empty string. The setter only
				// stores text for Initialize to parse back.
				if(mSecondValue == null)
					return string.Empty;

				TypeConverter converter = Descriptor.GetConverter(OperandType);
				if(converter == null)
					return string.Empty;
					
				if(!converter.CanConvertTo(typeof(string)))
					return string.Empty;
					
				return converter.ConvertToInvariantString(mSecondValue);
			}
		
			set
			{
				mSecondValueText = value;
			}
		}


		/// <summary>
		/// Gets or sets the type of the operand.
		/// </summary>
		/// <value>The type of the operand.</value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Type OperandType
		{
			get{ return mOperandType; }
			set 
			{ 
				// The event fires only on an actual change, with this component as sender and null
				// arguments.
				if(mOperandType != value)
				{
					mOperandType = value;
					if(OperandTypeChanged != null)
						OperandTypeChanged(this, null);
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether user can change operand type.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance can change operand type; otherwise, <c>false</c>.
		/// </value>
		public virtual bool CanChangeOperandType
		{
			// False unless a derived class sets the protected field.
			get { return mCanChangeOperandType; }
		}
		#endregion //Properties

		#region Abstract ..........................................................

		/// <summary>
		/// Gets a string to display on the RaltaRix.Automation.ConnectorBlock.
		/// </summary>
		/// <value>The block text.</value>
		public abstract string BlockText 
		{
			get;
		} 

		/// <summary>
		/// Performs the comparison.
		/// </summary>
		/// <param name="value1">The value1.</param>
		/// <param name="value2">The value2.</param>
		/// <returns></returns>
		protected abstract bool DoComparison(object value1, object value2);
		#endregion //Abstract

		#region Fields ............................................................

		private object mFirstValue;

		private object mSecondValue;

		/// <summary>
		/// The operand type starts as int, and mOperandTypeName starts as the same full name, so
		/// Initialize resolves a type only when a different name was stored.
		/// </summary>
		protected Type mOperandType = typeof(int);

		protected bool mCanChangeOperandType = false;

		private string mOperandTypeName = default(int).GetType().FullName;

		private string mSecondValueText = string.Empty;

		/// <summary>
		/// Occurs when [operand type changed].
		/// </summary>
		public event EventHandler OperandTypeChanged;
		#endregion //Fields

		#region Methods ...........................................................

		/// <summary>
		/// Receives a <see cref="System.IServiceProvider"/> that provides a container
		/// for a RaltaRix.Controls.ComparisonOperators.CompareToStaticValue object.
		/// </summary>
		/// <param name="serviceProvider"> The <see cref="IServiceProvider"/>
		/// service obtained from the containing <see cref="System.ComponentModel.IContainer"/>.</param>
		/// <param name="initialCreate">true if the component was 
		/// created by the user's explicit action.  Set to false
		/// if the component is being added via the Deserializer.</param>
		/// <exception cref="System.ArgumentNullException">serviceProvider is null</exception>
		/// <exception cref="RaltaRix.Controls.ServiceNotAvailableException">The 
		/// System.ComponentModel.Design.ITypeResolutionService cannot be resolved from the
		/// serviceProvider.</exception>
		protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
		{
			base.Initialize(serviceProvider, initialCreate);  // always invoke base

			mInstanceUniqueId = UniqueId;
			if(String.IsNullOrEmpty(ComponentName))
				ComponentName = (string)ExtendedProperty.GetValue(this, ExtendedProperty.Name, string.Empty);

			// Equal names need no lookup, so the type resolver is required only when the stored
			// name differs. GetType with throwOnError true throws when that name cannot be
			// resolved.
			if(mOperandTypeName != mOperandType.FullName)
			{
				ITypeResolutionService tResolver = serviceProvider.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
				if(tResolver == null)
					throw new ServiceNotAvailableException(typeof(ITypeResolutionService));
				mOperandType = tResolver.GetType(mOperandTypeName, true);
			}

			// String operands are always converted, so empty text becomes an empty string. For
			// other types, empty text is skipped and SecondValue keeps the constructor default,
			// such as 0 for numeric blocks.
			if(OperandType == typeof(string) || mSecondValueText != string.Empty)
			{
				TypeConverter converter = Descriptor.GetConverter(OperandType);

				if(converter != null && converter.CanConvertFrom(typeof(string)))
				{
					// The invariant culture is tried first, matching SecondValueText's getter. On
					// failure the error is traced and published and the current culture is tried;
					// an exception from that second attempt propagates out of Initialize.
					try { mSecondValue = converter.ConvertFromInvariantString(mSecondValueText); }
					catch(Exception ex)
					{
						Diagnostic.TraceError(TraceCategory.SERIALIZATION, String.Format("Unable to convert '{0}' from Invariant string.  Trying ConvertFromString().", mSecondValueText));
						Diagnostic.PublishException(ex);
						mSecondValue = converter.ConvertFromString(mSecondValueText);
					}
				}
			}
		}
		
		/// <summary>
		/// Does the custom work.
		/// </summary>
		/// <param name="instance">The instance.</param>
		/// <param name="inputValueHash">The input value hash.</param>
		/// <param name="outputValueHash">The output value hash.</param>
		/// <param name="e">The <see cref="RaltaRix.Automation.ExecutionEventArgs"/> instance containing the event data.</param>
		protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e)
		{
			// A missing FirstValue key yields null from the Hashtable, and the comparison receives
			// that null unchanged.
			object value = inputValueHash["FirstValue"];
			if(DoComparison(value, mSecondValue))
			{
				if(SolvedTrue != null)
				{
					SolvedTrue(this, e);
				}
			}
			else
			{
				if(SolvedFalse != null)
				{
					SolvedFalse(this, e);
				}
			}
		}
		
		/// <summary>
		/// Creates a data fitting.
		/// </summary>
		protected override void CreateDataFittings()
		{
			// Do nothing as this component does not use fittings
		}

		/// <summary>
		/// Safes the convert to double.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		protected double SafeConvertToDouble(object value)
		{
			try { return Convert.ToDouble(value); }
			catch(Exception ex)
			{
				string valueString;
				if(value == null)
					valueString = "NULL";
				else
					valueString = value.ToString();
				string msg = string.Format("Could not convert value ({0}) to Double for {1} evaluation.", valueString, GetType().Name);
				throw new InvalidCastException(msg, ex);
			}
		}
		#endregion //Methods
	}
}
