/*
 * Declares a workspace banner that shows a message at a set severity, or arbitrary content, and
 * can hide it, with events for content and visibility changes.
 */
using System;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Studio.Shared
{
    public interface IWorkspaceBannerService
    {
        event EventHandler<BannerModel> ContentChanged;
        event EventHandler<bool> VisibilityChanged;

        void ShowInfo(string message);

        void ShowWarning(string message);

        void ShowError(string message);

        void ShowContent(object contentControl);

        void Hide();
    }
}
