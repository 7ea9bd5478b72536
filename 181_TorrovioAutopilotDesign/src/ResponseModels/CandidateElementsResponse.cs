/*
 * Holds the candidate elements as a list that starts empty, so readers can enumerate it without a
 * null check.
 */
using System.Collections.Generic;
using Torrovio.Autopilot.Design.Services;

namespace Torrovio.Autopilot.Design.ResponseModels
{
  public class CandidateElementsResponse
  {
    public List<CandidateElementModel> Candidates { get; set; } = new List<CandidateElementModel>();
  }
}
