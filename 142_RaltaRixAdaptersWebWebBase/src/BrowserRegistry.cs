/*
 * Keeps the adapter's registered virtual browser targets and browser windows in two separate
 * lists, each guarded by a lock on the list itself. Registration adds an item once and subscribes
 * to its Disposed event. That event's handler unsubscribes and removes the item, so disposed
 * objects leave the registry without an explicit unregister call. Lookups scan under the lock:
 * DefaultBrowser picks the first suitable browser in registration order, and windows can be found
 * by native window id or by handle.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web.WebBase.Targets;
using System.Diagnostics.Contracts;
using RaltaRix.Design;
using RaltaRix.Adapters.Windows;

namespace RaltaRix.Adapters.Web.WebBase
{
    /// <inheritdoc/>
    public class BrowserRegistry : IBrowserRegistry
    {
        /// <summary>
        /// Kept in registration order, which decides DefaultBrowser; the list is also the lock
        /// object for all browser access.
        /// </summary>
        private readonly List<VirtualBrowserTarget> mBrowsers = new List<VirtualBrowserTarget>();

        /// <summary>
        /// Locked separately from mBrowsers, so browser operations and window operations never wait
        /// on each other.
        /// </summary>
        private readonly List<IBrowserWindow> mBrowserWindows = new List<IBrowserWindow>();
        private IAdapter mAdapter;
        public BrowserRegistry(IAdapter adapter)
        {
            mAdapter = adapter;
        }

        /// <inheritdoc/>
        public void RegisterBrowser(VirtualBrowserTarget browser)
        {
            lock (mBrowsers)
            {
                // A duplicate registration is a no-op, which also keeps the Disposed handler from
                // being attached twice.
                if ( !mBrowsers.Contains(browser) )
                {
                    mBrowsers.Add(browser);
                    browser.Disposed += OnBrowserDisposed;
                    Diagnostic.TraceInfo(TraceCategory.WEB, mAdapter, browser, $"{nameof(BrowserRegistry)}.{nameof(RegisterBrowser)}: Registered VirtualBrowserTarget {WindowHelper.HwndToString(browser.Handle)}");
                }
            }
        }

        /// <inheritdoc/>
        public VirtualBrowserTarget DefaultBrowser
        {
            get
            {
                lock (mBrowsers)
                {
                    if(mBrowsers.Count > 0)
                    {
                        // Returns the first browser, in registration order, that is a dynamic form
                        // target or has at least one top-level document; a dynamic form target
                        // qualifies even with no documents.
                        foreach (VirtualBrowserTarget browser in mBrowsers)
                        {
                            if (browser is VirtualBrowserDynamicFormTarget)
                                return browser; 

                            if (browser.TopLevelDocuments.Length > 0)
                                return browser;
                        }
                        // Browsers exist but none qualifies; the message differs from the
                        // empty-registry case below so the two failures can be told apart.
                        throw new Torrovio.Exceptions.BaseApplicationException("No browser with at least one registered top-level document could be located");
                    }
                    else
                    {
                        throw new Torrovio.Exceptions.BaseApplicationException("No browsers have been registered with the BrowserRegistry");
                    }
                }
            }
        }

        /// <inheritdoc/>
        public void RegisterBrowserWindow(IBrowserWindow browserWindow)
        {
            // Null is refused up front because the window's Disposed event and NativeWindowId are
            // used once it is added.
            if (browserWindow == null)
                throw new ArgumentNullException(nameof(browserWindow));

            lock (mBrowserWindows)
            {
                if (!mBrowserWindows.Contains(browserWindow))
                {
                    mBrowserWindows.Add(browserWindow);
                    browserWindow.Disposed += OnBrowserWindowDisposed;
                    Diagnostic.TraceInfo(TraceCategory.WEB, mAdapter, browserWindow,
                        $"{nameof(BrowserRegistry)}.{nameof(RegisterBrowserWindow)}: Registered IBrowserWindow {browserWindow.NativeWindowId}");
                }
            }
        }

        /// <inheritdoc/>
        public IBrowserWindow GetBrowserWindow(int nativeWindowId)
        {
            lock (mBrowserWindows)
            {
                foreach (var bw in mBrowserWindows)
                {
                    if (bw.NativeWindowId == nativeWindowId)
                        return bw;
                }
            }

            // A miss by native window id is traced as a warning; the handle lookup below returns
            // null without tracing.
            Diagnostic.TraceWarning(TraceCategory.WEB, mAdapter, null,
                $"{nameof(BrowserRegistry)}.{nameof(GetBrowserWindow)}: Unable to locate IBrowserWindow with native window id {nativeWindowId}");
            return null;
        }

        /// <inheritdoc/>
        public IBrowserWindow GetBrowserWindow(nint hwnd)
        {
            lock (mBrowserWindows)
            {
                foreach (var bw in mBrowserWindows)
                {
                    if (bw.Handle == hwnd)
                        return bw;
                }
            }

            return null;
        }

        public List<IBrowserWindow> GetBrowserWindows()
        {
            lock (mBrowserWindows)
            {
                // Returns a copy taken under the lock, so callers can enumerate it while windows
                // register or are disposed on other threads.
                var bws = new List<IBrowserWindow>(mBrowserWindows);
                return bws;
            }
        }

        // Event handlers for disposed browsers/windows

        private void OnBrowserDisposed(object sender, EventArgs e)
        {
            if (sender is VirtualBrowserTarget browser)
            {
                // Unsubscribing first means a repeated Disposed event finds no handler; removal
                // then happens under the same lock that registration uses.
                browser.Disposed -= OnBrowserDisposed;

                lock (mBrowsers)
                {
                    if (mBrowsers.Contains(browser))
                    {
                        mBrowsers.Remove(browser);
                        Diagnostic.TraceInfo(TraceCategory.WEB, mAdapter, browser, $"{nameof(BrowserRegistry)}.{nameof(OnBrowserDisposed)}: Unregistered VirtualBrowserTarget {WindowHelper.HwndToString(browser.Handle)}");
                    }
                }
            }
        }

        private void OnBrowserWindowDisposed(object sender, EventArgs e)
        {
            if (sender is IBrowserWindow bw)
            {
                bw.Disposed -= OnBrowserWindowDisposed;

                lock (mBrowserWindows)
                {
                    if (mBrowserWindows.Contains(bw))
                    {
                        mBrowserWindows.Remove(bw);
                        // Only VirtualBrowserFormTarget supplies a cached handle for the trace
                        // message; other window types are logged with a zero handle.
                        nint hwnd = IntPtr.Zero;
                        if (bw is VirtualBrowserFormTarget)
                        {
                            hwnd = (bw as VirtualBrowserFormTarget).CachedHandle;
                        }
                        Diagnostic.TraceInfo(TraceCategory.WEB, mAdapter, bw, $"{nameof(BrowserRegistry)}.{nameof(OnBrowserWindowDisposed)}: Unregistered IBrowserWindow {WindowHelper.HwndToString(hwnd)}");
                    }
                }
            }
        }
    }
}
