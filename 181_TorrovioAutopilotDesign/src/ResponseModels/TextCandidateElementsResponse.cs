/*
 * Response holding text candidate elements; the list starts empty rather than null.
 */
using System.Collections.Generic;
using Torrovio.Autopilot.Design.Services;

namespace Torrovio.Autopilot.Design.ResponseModels;

public class TextCandidateElementsResponse
{
    public List<TextCandidateElementModel> Candidates { get; set; } = [];
}
