namespace Torrovio.Autopilot.Design.Models;

/// <summary>
/// One entry of the AI call tracker history: who sent it (the prompt, or the model that answered) and its text.
/// </summary>
public class AICallTrackerMessageModel
{
    public string Sender { get; set; }

    public string Message { get; set; }
}
