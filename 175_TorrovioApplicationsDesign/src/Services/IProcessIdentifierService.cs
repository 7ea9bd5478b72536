/*
 * Capture-session contract: start capturing, resolve System.Drawing points to process identifier
 * models, then stop capturing.
 */
using RaltaRix.Adapters.Windows.Models;
using System.Windows;

namespace Torrovio.Applications.Design.Services;

public interface IProcessIdentifierService
{
    bool StartCapturing();

    ProcessIdentifierModel GetProcessIdentifierModel(System.Drawing.Point point);

    void StopCapturing();
}
