/*
 * Chooses an operation creator to turn a ConnectionBlockModel into an OperationModel. Creators are
 * discovered from this assembly on the first call and cached as a list. The first specific creator
 * that accepts the block wins. Otherwise the first generic creator is used, and when no creator
 * fits at all the result is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectOverview.Models;
using Torrovio.ProjectOverview.Services.OperationCreators;
using Torrovio.Core.Services;

namespace Torrovio.ProjectOverview.Services
{
  [Service(typeof(IOperationModelFactory), ServiceType.Transient, SupportedContainers.Studio)]
  public class OperationModelFactory : IOperationModelFactory
  {
    private readonly IServiceDiscovery mServiceDiscovery;
    private IEnumerable<IOperationCreator> mOperationCreators;

    public OperationModelFactory(IServiceDiscovery serviceDiscovery) => this.mServiceDiscovery = serviceDiscovery;

    public OperationModel CreateOperationModel(ConnectionBlockModel block)
    {
      if ((object) block == null)
        throw new ArgumentNullException(nameof (block));
      // Discovery runs once per factory instance; later calls reuse the cached list.
      if (this.mOperationCreators == null)
      {
        IEnumerable<IOperationCreator> source = this.mServiceDiscovery.GetServices(this.GetType().Assembly.GetName().Name, true, new Type[1]
        {
          typeof (IOperationCreator)
        }).Cast<IOperationCreator>();
        this.mOperationCreators = source.OfType<IOperationCreator>().ToList<IOperationCreator>();
      }
      // Generic creators are skipped here even if they accept the block, so they only serve as the
      // fallback.
      IOperationCreator operationCreator = this.mOperationCreators.FirstOrDefault<IOperationCreator>(op => !(op is IGenericOperationCreator) && op.CanHandleBlock(block));
      if (operationCreator == null)
        operationCreator = this.mOperationCreators.OfType<IGenericOperationCreator>().FirstOrDefault<IGenericOperationCreator>();
      return operationCreator?.CreateOperationModel(block);
    }
  }
}
