using RaltaRix;
using RaltaRix.Automation;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectOverview.Models;
using System;
using System.Linq;
using MemberPrototype = RaltaRix.Automation.MemberPrototype;

namespace Torrovio.ProjectOverview.Services.OperationCreators
{
    /// <summary>
    /// Represents an implementation of <see cref="IEventOperationCreator"/>, which is registered under RaltaRix's <see cref="ServiceRegistry"/> as
    /// a <see cref="ServiceType.Application"/> custom service so that RaltaRix will instantiate a singleton instance of this service class when
    /// requested and implicitly wire up it's dependency properties.
    /// </summary>
    /// <remarks><see cref="EventOperationCreator"/> instantiates <see cref="OperationModel"/> instances from <see cref="ConnectionBlockModel"/>, whose <see cref="ConnectionBlockModel.ConnectableType"/> is a <see cref="ConnectableEvent"/>.</remarks>
    [Service(typeof(IEventOperationCreator), ServiceType.Application, SupportedContainers.Studio)]
    public class EventOperationCreator : BaseOperationCreator, IEventOperationCreator
    {
        #region Constructors

        /// <summary>
        /// Initializes an instance of <see cref="EventOperationCreator"/>.
        /// </summary>
        /// <param name="componentInfoService">The <see cref="IComponentInfoService"/> component service dependency.</param>
        /// <param name="componentDictionary">The <see cref="IComponentDictionaryService"/> component service dependency.</param>
        /// <exception cref="ArgumentNullException"><paramref name="componentInfoService"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="componentDictionary"/> is <see langword="null"/>.</exception>
        public EventOperationCreator( IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionary )
            : base( componentInfoService, componentDictionary ) { }
        #endregion

        #region OperationCreator Overrides
        /// <summary>
        /// Determines whether this <see cref="IOperationCreator"/> is capable of processing the provided <see paramref="block"/>.
        /// </summary>
        /// <param name="block">The <see cref="ConnectionBlockModel"/> to be validated.</param>
        /// <returns>
        /// A <see cref="bool"/> value that indicates whether this <see cref="IOperationCreator"/> is capable of processing the provided <see paramref="block"/>;
        /// <see langword="true"/> if capable; otherwise, <see langword="false"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="block"/> is <see langword="null"/>.</exception>
        public override bool CanHandleBlock( ConnectionBlockModel block )
        {
            if ( block == null ) { throw new ArgumentNullException( nameof( block ) ); }

            // The exact Type comparison matches only blocks whose ConnectableType is
            // ConnectableEvent itself. A type derived from it returns false and falls through to
            // another creator.
            return block.ConnectableType == typeof( ConnectableEvent );
        }

        /// <summary>
        /// Determines the operation type of the <see cref="ConnectionBlockModel"/> represented by <see paramref="block"/>.
        /// </summary>
        /// <param name="block">The <see cref="ConnectionBlockModel"/> to be examined.</param>
        /// <returns>The <see cref="OperationType"/> value that represents the type of operaiton represented by <see paramref="block"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="block"/> is <see langword="null"/>.</exception>
        public override OperationType GetOperationType( ConnectionBlockModel block )
        {
            if ( block == null ) { throw new ArgumentNullException( nameof( block ) ); }
            // The result is fixed for every non-null block. The block is checked only for null, so
            // that the contract matches the other creators.
            return OperationType.Event;
        }

        /// <summary>
        /// Constructs the <see cref="OperationModel"/> object for the event <see paramref="block"/>.
        /// </summary>
        /// <param name="block">The <see cref="ConnectionBlockModel"/> to be examined.</param>
        /// <param name="operationModel">A partial <see cref="OperationModel"/> to be completed.</param>
        /// <returns>An <see cref="OperationModel"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="block"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="operationModel"/> is <see langword="null"/>.</exception>
        public override OperationModel CompleteOperationModel( ConnectionBlockModel block, OperationModel operationModel )
        {
            if ( block == null ) { throw new ArgumentNullException( nameof( block ) ); }
            if ( operationModel == null ) { throw new ArgumentNullException( nameof( operationModel ) ); }

            // Use the display name when addtional event sources are present.
            if ( block.AdditionalEventSourceIds.Any() )
            {
                // A block with extra event sources gets its display name even when ComponentName
                // is set. Any() throws if AdditionalEventSourceIds is null, so this step relies on
                // the block always supplying a collection.
                operationModel.InstanceName = block.DisplayName;
            }
            else
            {
                // The fallback applies only when ComponentName is null. An empty ComponentName is
                // kept as the instance name.
                operationModel.InstanceName = block.ComponentName ?? block.InstanceName;
            }

            // With no member prototypes, the Description passed in is left as it was.
            if ( operationModel.MemberPrototypes.Any() )
            {
                // The Any() guard means FirstOrDefault returns the first element, not a default
                // from an empty list. Only that first prototype is used, and any later ones are
                // ignored.
                MemberPrototype memberPrototype = operationModel.MemberPrototypes.FirstOrDefault();
                operationModel.Description = memberPrototype.MemberName;
            }

            // The same instance that was passed in is changed and returned, so the caller's
            // reference already holds these values.
            return operationModel;
        }
        #endregion
    }
}
