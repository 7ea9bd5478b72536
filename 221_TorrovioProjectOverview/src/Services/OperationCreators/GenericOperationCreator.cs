using RaltaRix;
using RaltaRix.Automation;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectOverview.Models;
using System;

namespace Torrovio.ProjectOverview.Services.OperationCreators
{
    /// <summary>
    /// Represents an implementation of <see cref="IGenericOperationCreator"/>, which is registered under RaltaRix's <see cref="ServiceRegistry"/> as
    /// a <see cref="ServiceType.Application"/> custom service so that RaltaRix will instantiate a singleton instance of this service class when
    /// requested and implicitly wire up it's dependency properties.
    /// </summary>
    /// <remarks><see cref="GenericOperationCreator"/> instantiates <see cref="OperationModel"/> instances from any <see cref="ConnectionBlockModel"/>.</remarks>
    [Service(typeof(IGenericOperationCreator), ServiceType.Application, SupportedContainers.Studio)]
    public class GenericOperationCreator : BaseOperationCreator, IGenericOperationCreator
    {
        #region Constructors
        /// <summary>
        /// Initializes an instance of <see cref="GenericOperationCreator"/>.
        /// </summary>
        ///  <param name="componentInfoService">The <see cref="IComponentInfoService"/> component service dependency.</param>
        /// <param name="componentDictionary">The <see cref="IComponentDictionaryService"/> component service dependency.</param>
        /// <exception cref="ArgumentNullException"><paramref name="componentInfoService"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="componentDictionary"/> is <see langword="null"/>.</exception>
        public GenericOperationCreator( IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionary )
            : base( componentInfoService, componentDictionary ) { }
        #endregion

        #region OperationCreator Overrides
        /// <summary>
        /// Determines whether this <see cref="IOperationCreator"/> is capable of processing the provided <see paramref="block"/>.
        /// </summary>
        /// <param name="block">The <see cref="ConnectionBlockModel"/> to be validated.</param>
        /// <returns>A <see cref="bool"/> value that indicates whether this <see cref="IOperationCreator"/> is capable of processing the provided <see paramref="block"/>; <see langword="true"/> if capable; otherwise, <see langword="false"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="block"/> is <see langword="null"/>.</exception>
        public override bool CanHandleBlock( ConnectionBlockModel block )
        {
            if ( block == null )
            {
                throw new ArgumentNullException( nameof( block ) );
            }
            // Every non-null block is accepted, including event and exit point blocks. This
            // creator therefore acts as a fallback only if the more specific creators are asked
            // first.
            return true;
        }

        /// <summary>
        /// Determines the operation type of the <see cref="ConnectionBlockModel"/> represented by <see paramref="block"/>.
        /// </summary>
        /// <param name="block">The <see cref="ConnectionBlockModel"/> to be examined.</param>
        /// <returns>The <see cref="OperationType"/> value that represents the type of operaiton represented by <see paramref="block"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="block"/> is <see langword="null"/>.</exception>
        public override OperationType GetOperationType( ConnectionBlockModel block )
        {
            if ( block == null )
            {
                throw new ArgumentNullException( nameof( block ) );
            }
            // This is the same value for every block, so event and exit point blocks handled here
            // would also be typed Other.
            return OperationType.Other;
        }

        /// <summary>
        /// Constructs the <see cref="OperationModel"/> object for the <see paramref="block"/>.
        /// </summary>
        /// <param name="block">The <see cref="ConnectionBlockModel"/> to be examined.</param>
        /// <param name="operationModel">A partial <see cref="OperationModel"/> to be completed.</param>
        /// <returns>An <see cref="OperationModel"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="block"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="operationModel"/> is <see langword="null"/>.</exception>
        public override OperationModel CompleteOperationModel( ConnectionBlockModel block, OperationModel operationModel )
        {
            if ( block == null )
            {
                throw new ArgumentNullException( nameof( block ) );
            }
            if ( operationModel == null )
            {
                throw new ArgumentNullException( nameof( operationModel ) );
            }

            string instanceName = GetInstanceName( block );
            string memberName = block.DisplayName;
            // Example: instance name "Button1" and display name "Click" give "Button1.Click". A
            // null, empty or whitespace-only instance name gives just "Click", with no leading
            // dot. A null DisplayName becomes "Button1." through interpolation, or null when
            // unqualified.
            operationModel.Description = string.IsNullOrWhiteSpace( instanceName ) ? memberName : $"{instanceName}.{memberName}";

            // Only Description is set here. InstanceName and the other fields keep whatever the
            // partial model already held.
            return operationModel;
        }
        #endregion
    }
}
