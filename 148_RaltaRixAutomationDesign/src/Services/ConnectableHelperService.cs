/*
 * Answers design-time questions about connectable hosts by reading attributes on the host's
 * runtime type, including inherited ones. GetDesigner builds a type name from
 * ConnectableDesignInfoAttribute, resolves it through the injected ITypeResolutionService and
 * creates a new ConnectableHostDesignInfo. Each of the four flag queries goes through GetDesigner,
 * so every query resolves and instantiates a fresh object. GetConnectionBlockColor reads
 * ConnectionBlockColorAttribute instead.
 */
namespace RaltaRix.Automation.Design.Services
{
    using Torrovio.RaltaRix;
    using System;
    using System.ComponentModel.Design;
    using System.Reflection;
    
    [Service(typeof(IConnectableHelperService), ServiceType.Global, SupportedContainers.Design)]
    public class ConnectableHelperService : IConnectableHelperService
    {
        private readonly ITypeResolutionService mTypeResolutionService;

        public ConnectableHelperService(ITypeResolutionService typeResolutionService)
        {
            // A null resolver fails here at construction rather than at the first lookup.
            mTypeResolutionService = typeResolutionService ?? throw new ArgumentNullException(nameof(typeResolutionService));
        }

        public ConnectableHostDesignInfo GetDesigner(IConnectableHost connectableHost)
        {
            if (connectableHost == null)
            {
                throw new ArgumentNullException("connectableHost");
            }

            // Passing true includes attributes declared on base types, so a subclass of an
            // attributed host uses the same designer.
            var connectableDesignInfoAttribute = connectableHost.GetType().GetCustomAttribute<ConnectableDesignInfoAttribute>(true);
            if (connectableDesignInfoAttribute == null)
            {
                // A host type without the attribute throws, and the flag queries below pass that
                // exception on.
                throw new System.NullReferenceException("Could not get ConnectableDesignerAttribute for Type: " + connectableHost.GetType().FullName);
            }

            // Builds the form "TypeName, AssemblyName"; for example, designer type A.B in assembly
            // C gives "A.B, C". With throwOnError true, GetType throws instead of returning null
            // when the name can't be resolved.
            string type = connectableDesignInfoAttribute.DesignerTypeName + ", " + connectableDesignInfoAttribute.AssemblyName;
            Type designerType = mTypeResolutionService.GetType(type, true);

            // Needs a public parameterless constructor, and the cast throws if the resolved type
            // isn't a ConnectableHostDesignInfo.
            return (ConnectableHostDesignInfo)Activator.CreateInstance(designerType);

        }

        /// <summary>
        /// Nothing is cached: each query builds a new design-info object just to read one flag.
        /// </summary>
        public bool MustHostMember(IConnectableHost connectableHost)
        {
            return GetDesigner(connectableHost).MustHostMember;
        }

        public bool CanRenameInstance(IConnectableHost connectableHost)
        {
            return GetDesigner(connectableHost).CanRenameInstance;
        }

        public bool AlwaysExecutes(IConnectableHost connectableHost)
        {
            return GetDesigner(connectableHost).AlwaysExecutes;
        }

        public bool AllowShowKeys(IConnectableHost connectableHost)
        {
            return GetDesigner(connectableHost).AllowShowKeys;
        }

        public ConnectionBlockColor GetConnectionBlockColor(IConnectableHost connectableHost)
        {
            if (connectableHost == null)
            {
                throw new ArgumentNullException("connectableHost");
            }

            // Read independently of the designer attribute, and also including base types.
            var connectionBlockColorAttribute = connectableHost.GetType().GetCustomAttribute<ConnectionBlockColorAttribute>(true);

            // Unlike GetDesigner, a missing attribute is not an error here; the host gets
            // Default.
            if (connectionBlockColorAttribute == null) return ConnectionBlockColor.Default;

            return connectionBlockColorAttribute.ColorType;
        }
  }
}
