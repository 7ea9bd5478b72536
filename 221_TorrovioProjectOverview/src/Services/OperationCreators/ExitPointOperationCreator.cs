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
    /// Represents an implementation of <see cref="IExitPointOperationCreator"/>, which is registered under RaltaRix's <see cref="ServiceRegistry"/> as
    /// a <see cref="ServiceType.Application"/> custom service so that RaltaRix will instantiate a singleton instance of this service class when
    /// requested and implicitly wire up it's dependency properties.
    /// </summary>
    /// <remarks><see cref="ExitPointOperationCreator"/> instantiates <see cref="OperationModel"/> instances from <see cref="ConnectionBlockModel"/>, whose <see cref="ConnectionBlockModel.ConnectableType"/> is a <see cref="ExitPoint"/>.</remarks>
    [Service(typeof(IExitPointOperationCreator), ServiceType.Application, SupportedContainers.Studio)]
    public class ExitPointOperationCreator : BaseOperationCreator, IExitPointOperationCreator
    {
        #region Constructors
        /// <summary>
        /// Initializes an instance of <see cref="ExitPointOperationCreator"/>.
        /// </summary>
        /// <param name="componentInfoService">The <see cref="IComponentInfoService"/> component service dependency.</param>
        /// <param name="componentDictionary">The <see cref="IComponentDictionaryService"/> component service dependency.</param>
        /// <exception cref="ArgumentNullException"><paramref name="componentInfoService"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="componentDictionary"/> is <see langword="null"/>.</exception>
        public ExitPointOperationCreator( IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionary )
            : base( componentInfoService, componentDictionary ) { }
        #endregion

        #region OperationCreator Overrides
        /// <summary>
        /// Like the event creator, this uses exact Type equality, so only a ConnectableType of
        /// ExitPoint itself is accepted.
        /// </summary>
        public override bool CanHandleBlock( ConnectionBlockModel block )
        {
            if ( block == null )
            {
                throw new ArgumentNullException( nameof( block ) );
            }

            return block.ConnectableType == typeof( ExitPoint );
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

            // The value is constant for any non-null block. The block's contents are never read.
            return OperationType.ExitPoint;
        }

        /// <summary>
        /// Constructs the <see cref="OperationModel"/> object for the exit point <see paramref="block"/>.
        /// </summary>
        /// <param name="block">The <see cref="ConnectionBlockModel"/> to be examined.</param>
        /// <param name="operationModel">A partially completed <see cref="OperationModel"/> to be finished.</param>
        /// <returns>The <see cref="OperationModel"/> value that represents the block.</returns>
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

            // The order of these two lines matters. The incoming Description must be copied into
            // InstanceName before it is cleared; swapping them would lose it. For example,
            // Description "Done" becomes InstanceName "Done" and Description "". Any InstanceName
            // set earlier is overwritten.
            operationModel.InstanceName = operationModel.Description;
            // The Description becomes an empty string, not null, so later string use needs no null
            // check. The block itself is not read here, only null-checked.
            operationModel.Description = string.Empty;

            return operationModel;
        }
        #endregion
    }
}
