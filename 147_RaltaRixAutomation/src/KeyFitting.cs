using System.Reflection;
using System.ComponentModel;
using RaltaRix.Design;
using System.Security.Permissions;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Defines the behavior of the out-of-the-box Key fitting.</summary>
	/// <remarks>
	/// <para>
	/// The fitting label for this is "Key", the default value is the property "SmartKey"
	/// in the design host.  This fitting is never linked so the "SmartKey" will always
	/// be used.
	/// </para>
	/// </remarks>
	/// <seealso cref="DesignerHostConnector.ConnectKeysToAutomation"/>
	public class KeyFitting : EditableFitting
	{
		/// <summary>
		/// Constructor which sets the label "Key"  and its default value as "SmartKey" property in the 
		/// designer host with FittingEditStyle.WhenNotLinked.
		/// </summary>
		/// <param name="connectableHost"> The IConnectableHost.</param>
		/// <remarks>
		/// The "SmartKey" property in the design host is a special property.
		/// It is used in ConnectKeysToAutomation().
        /// The KeyFitting is never linked, and we always use this property from the designer host to connect
        /// to clone-keys on a connectable (often a group called AirFiles).
		/// </remarks>
		/// <seealso cref="DesignerHostConnector.EnsureBusinessFileConnectsToClones"/>
		/// <seealso cref="DesignerHostConnector.ConnectKeysToAutomation"/>
		/// <seealso cref="DesignerHostConnector.DependencyResults"/>
		public KeyFitting (IConnectableHost connectableHost)
            : base((ComponentIdentity)ExtendedProperty.GetValue((IComponent)connectableHost, ExtendedProperty.UniqueId, ComponentIdentity.Empty)
                , connectableHost.GetType().GetProperty("SmartKey"), FittingEditStyle.WhenNotLinked,
                "Key", "" ,true, null)
        {
            // The base call uses the host's UniqueId extended property, or ComponentIdentity.Empty
            // when it is unset. It also takes the host type's public SmartKey property, which
            // GetProperty gives as null if the type has none. The block type is named by string,
            // so renaming KeyFittingBlock is not caught at compile time.
            FittingBlockType = "RaltaRix.Automation.Design.ConnectionBlocks.KeyFittingBlock";
        }

	}
}
