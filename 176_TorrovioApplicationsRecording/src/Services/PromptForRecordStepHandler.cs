/*
 * Declares callbacks for record-step prompts and target button clicks, each receiving the control
 * target and its scaled rectangle.
 */
using RaltaRix.Adapters.Targets;
using RaltaRix.Design;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;

namespace Torrovio.Applications.Recording.Services
{
    /// <summary>
    /// Handlers get the token source itself, so they can also trigger cancellation.
    /// </summary>
    public delegate void PromptForRecordStepHandler(IBasicControlTarget target, CancellationTokenSource cts, Rect scaledTargetRect, ComponentIdentity controlId);
    public delegate void TargetButtonClickEventHandler(object sender, RoutedEventArgs e, IBasicControlTarget target, Rect scaledTargetRect);
}
