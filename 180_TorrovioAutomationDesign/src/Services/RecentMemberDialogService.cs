/*
 * Holds one height value in memory for the recent-member dialog. The first Initialize call seeds
 * it, and every later save overwrites it.
 */
using Torrovio.RaltaRix;

namespace Torrovio.Automation.Design.Services;

/// <summary>
/// Service the keeps track of the RecentMemberDialog resources size
/// </summary>
[Service(typeof(IRecentMemberDialogService), ServiceType.Studio, SupportedContainers.Studio)]
public class RecentMemberDialogService : IRecentMemberDialogService
{
    private bool mInitialized;
    private double mHeight;

    /// <inheritdoc/>
    public void Initialize(double height)
    {
        // Later Initialize calls are ignored, so they cannot overwrite a height that was already
        // saved.
        if (mInitialized) return;

        mHeight = height;
        mInitialized = true;
    }

    /// <inheritdoc/>
    public double GetHeight() => mHeight;

    /// <inheritdoc/>
    public void SaveHeight(double height) => mHeight = height;
}
