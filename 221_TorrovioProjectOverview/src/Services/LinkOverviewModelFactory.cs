/*
 * Builds the overview model for a link between two operations, choosing its link type and any
 * label. When the source is a loop, every member except Complete yields an iteration link labelled
 * with the member name. Decision links carry their decision value. All other links are simple, and
 * are labelled with the member name when the source component is a WaitForEvent, or with True or
 * False when the source is a comparison.
 */
using System;
using Torrovio.RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectOverview.Models;
using Torrovio.Core.ComponentServices;

namespace Torrovio.ProjectOverview.Services
{
  [Service(typeof(ILinkOverviewModelFactory), ServiceType.Transient, SupportedContainers.Studio)]
  public class LinkOverviewModelFactory : ILinkOverviewModelFactory
  {
    private readonly IComponentInfoService mComponentInfoService;

    public LinkOverviewModelFactory(IComponentInfoService componentInfoService) => this.mComponentInfoService = componentInfoService;

    public LinkOverviewModel CreateLinkOverviewModel(
      LinkModel link,
      OperationModel fromOperation,
      OperationModel toOperation)
    {
      if ((object) link == null)
        throw new ArgumentNullException(nameof (link));
      if (fromOperation == null)
        throw new ArgumentNullException(nameof (fromOperation));
      if (toOperation == null)
        throw new ArgumentNullException(nameof (toOperation));
      LinkOverviewModel overviewModel = new LinkOverviewModel()
      {
        FromOperation = fromOperation,
        ToOperation = toOperation
      };
      // A loop's Complete link returns with LinkType left at its default and no description; a
      // member such as Item gives an Iteration link described as Item.
      if (fromOperation.OperationType == OperationType.Loop)
      {
        if (link.FromMemberName != "Complete")
        {
          overviewModel.LinkType = LinkType.Iteration;
          overviewModel.Description = link.FromMemberName;
        }
        return overviewModel;
      }
      // Decision links return before any description logic runs.
      if (link.IsDecisionLink)
      {
        overviewModel.LinkType = LinkType.Decision;
        overviewModel.DecisionValue = link.DecisionValue;
        return overviewModel;
      }
      // The component type is looked up only for execution links whose source has a non-empty
      // connectable id.
      if (link.IsExecutionLink && !ComponentIdentity.IsNullOrEmpty(fromOperation.ConnectableId) && this.mComponentInfoService.GetComponentType(fromOperation.ConnectableId) == typeof (WaitForEvent))
        overviewModel.Description = link.FromMemberName;
      overviewModel.LinkType = LinkType.Simple;
      // For comparisons, SolvedFalse and SolvedTrue replace any description set above with False
      // or True.
      if (fromOperation.OperationType == OperationType.Comparison)
      {
        if (link.FromMemberName == "SolvedFalse")
          overviewModel.Description = "False";
        if (link.FromMemberName == "SolvedTrue")
          overviewModel.Description = "True";
      }
      return overviewModel;
    }
  }
}
