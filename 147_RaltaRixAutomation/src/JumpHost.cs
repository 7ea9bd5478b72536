using System.ComponentModel.Design;
using System.ComponentModel;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;
using Torrovio.Shared;
using RaltaRix.Runtime;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Automation
{
	///<summary>
	///  Executes the label definition with the given name 
	/// as defined in the a label host.
	///</summary>
	///<remarks>
	/// <docFileIncludeIfHTML file="JumpHostRemarks.htm" />
	/// <docFileIncludeIfWinHelp file="JumpHostRemarks.hlp" />
	///</remarks>
	[ConnectionBlock( "RaltaRix.Automation.Design.ConnectionBlocks.JumpBlock" , "RaltaRix.Automation.Design" , true)]
    [RaltaRix.Design.Replacable(false)]
	public class JumpHost : ConnectableMethod, IValidatePaste
	{
        /// <summary>
        /// It overrides the InstanceName from base class to define the custom naming for this connectable.
        /// </summary>
		[Browsable( false )]
		[MemberVisibility( MemberVisibilityLevel.Never )]
		public override string InstanceName
        {
            get
            {
                LabelHost labelHost = LabelHost;
                if( labelHost == null )
                {
                    return base.InstanceName;
                }
                return "Jump To " + labelHost.LabelName;        
            }          
        }

        /// <summary>
        /// It returns LabelHost, to which this connectbale is connected.
        /// </summary>
		[Browsable( false )]
		[MemberVisibility( MemberVisibilityLevel.Never )]
		public LabelHost LabelHost
        {
            get
            {
                // This is resolved on every read rather than cached. It is null whenever the base
                // instance is not a LabelHost, and MemberDetails and DisplayName guard for that.
                return ConnectableHost.GetBaseInstance( this, null ) as LabelHost;
            }
        }

        /// <summary>
        /// It overrides the MemberDetails from base class to define the custom text to be shown.
        /// </summary>
		[Browsable( false )]
		[MemberVisibility( MemberVisibilityLevel.Never )]
		public override string MemberDetails
		{
			get
			{
				if (LabelHost == null)
				{
					return string.Empty;
				}
                // For a label named Retry this gives " . Jump To Retry - Retry", because
                // InstanceName already includes the label name.
                return " . " + InstanceName + " - " + LabelHost.LabelName;
			}
			set
			{
				base.MemberDetails = value;
			}
		}

        /// <summary>
        /// It overrides the DisplayName from base class to define the custom text to be shown.
        /// </summary>
		[Browsable( false )]
		[MemberVisibility( MemberVisibilityLevel.Never )]
		public override string DisplayName
        {
            get
            {
                if( LabelHost == null )
                {
                    return base.DisplayName;
                }
                return InstanceName;
            }
        }

        /// <summary>
        /// Overloaded method of ShoulProfile to specify it's behaviour on InvokeMethod.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Never )]
        protected override bool ShouldProfile( ExecutionEventArgs executionArgs )
		{
			// don't profile the actual execution of the label body
			return false;
		}

        /// <summary>
        /// It overrides the ExecuteInvoke from base class to define the behavior of Jump Host.
        /// It executes the label for which it is defined
        /// </summary>
        protected override object ExecuteInvoke( object instance , object[] parameters , ExecutionEventArgs e )
        {
            // Keys are the method's parameter names, and values are picked by Position. This
            // relies on parameters lining up with Method.GetParameters().
            Hashtable labelNameValues = new Hashtable( parameters.Length );
		    foreach (ParameterInfo parameterInfo in Method.GetParameters())
		    {
			    labelNameValues[ parameterInfo.Name ] = parameters[ parameterInfo.Position ];
			    // A null argument is filled from the local stack under the label's proxy id for
			    // that name. The entry stays null if no HiddenTypeProxy is stored there.
			    if (labelNameValues[ parameterInfo.Name ] == null)
			    {
				    ComponentIdentity paramId = LabelHost.GetParamProxyId(parameterInfo.Name);
				    HiddenTypeProxy proxyObject = e.LocalStack.GetLocal(paramId) as HiddenTypeProxy;
				    labelNameValues[ parameterInfo.Name ] = (proxyObject == null) ? null : proxyObject.GetInstance();
			    }
		    }
		    // The label body runs with the same execution args, so it shares e.LocalStack with the
		    // jump. The jump itself yields no value.
		    LabelHost.Execute( e , labelNameValues );
            return null;
        }

        /// <summary>
        /// It overrides the ShouldUpdateDependency from base class.
        /// The JumpHost shouldn't connect to Clone-Keys.  Instead It should take Clone-Key from Label host.
        /// </summary>
		[MemberVisibility( MemberVisibilityLevel.Never )]
		public override bool ShouldUpdateDependency()
		{
			return false;
		}

        /// <summary>
        /// It overloads the GetPlaybackDescription from base class to provide the playback description.
        /// </summary>
		[MemberVisibility( MemberVisibilityLevel.Never )]
		public override string GetPlaybackDescription(bool eventLink)
		{
			// This never returns null. A null DisplayName becomes an empty string.
			return (this.DisplayName == null) ? "" : this.DisplayName;
		}

        /// <summary>
		/// Implementation of IValidatePast to determine whether the jump can be pasted
		/// onto a design host.
		/// </summary>
		/// <remarks>
		/// 	The JumpHost can only be pasted onto a <see cref="IDesignerHost"/> if the
		/// 	associated <see cref="LabelHost"/> is on that designer.  If the associated LabelHost
		/// 	isn't on the designer this will return false and a messagebox will appear
		/// 	to the user as a warning.
		/// </remarks>
        [MemberVisibility( MemberVisibilityLevel.Never )]
        public bool CanPaste( IDesignerHost designerHost )
        {
            bool canPaste = false;
            // A jump matches its label by id: this jump's InstanceUniqueId must equal the label's
            // UniqueId.
            foreach( IComponent component in designerHost.Container.Components )
            {
                LabelHost labelHost = component as LabelHost;
                if ( labelHost != null && this.InstanceUniqueId == labelHost.UniqueId )
                {
                    canPaste = true;
                    break;
                }
            }
			if( !canPaste )
			{
				// Every refusal shows a message box before returning false, so calling this check
				// has a visible side effect.
				MessageBox.Show("Jump will not be pasted.  The associated Label is not on this automation.");
					return false;
			}
			return true;
        }

        /// <summary>
        /// Defines the behaviour for the connectable with respect to Paste.
        /// It should not be added to container.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Never )]
        public bool CheckBeforeAddToContainer()
        {
            return false;
        }
	}
}
