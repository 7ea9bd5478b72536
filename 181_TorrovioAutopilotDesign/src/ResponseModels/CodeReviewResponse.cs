/*
 * Carries new RASL text together with the code review notes that go with it.
 */
namespace Torrovio.Autopilot.Design.ResponseModels
{
public class CodeReviewResponse
{
public string NewRasl { get; set; }
public string CodeReviewNotes { get; set; }
}
}
