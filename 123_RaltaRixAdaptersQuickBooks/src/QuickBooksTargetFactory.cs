/*
 * Builds targets for a window when it is a grid form. When asked for an IWindow whose class name
 * is "MauiForm" and whose virtual type name is "MauiForm_Control", it creates a MauiFormTaget
 * through the target container. It then sets that target up with the window handle, broker and
 * invoke manager, and finally calls InitializeVirtual. Every other request yields null. The
 * factory also reports the translator file to inject.
 */
using System;
using RaltaRix.Adapters.QuickBooks.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.QuickBooks;

[TargetFactory(
    description: "QuickBooks client factory",
    module: "qbform32.dll",
    deployedFiles: new[] { TRANSLATOR_FILENAME_32 })]
public class QuickBooksTargetFactory : BaseVirtualTargetFactory
{
    const string TRANSLATOR_FILENAME = "RaltaRix.Translators.QuickBooks.dll";
    const string TRANSLATOR_FILENAME_32 = "RaltaRix.Translators.QuickBooks.x32.dll";

    const string GRID_CLASSNAME = "MauiForm";
    const string GRID_TYPENAME = "MauiForm_Control";

    [MemberVisibility(MemberVisibilityLevel.Supported)]
    public override ITarget CreateTarget(Type targetType, ITarget defaultTarget)
    {
        Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.ADAPTERS, "QuickBooksClientTargetFactory CreateTarget");

        // This stays null for every unmatched request, so the factory never returns defaultTarget
        // itself.
        ITarget result = null;

        if (targetType == typeof(IWindow))
        {
            if (defaultTarget is IWindow window)
            {
                string className = window.WindowClassName;
                string nativeTypeName = window.NativeTypeName;
                Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.ADAPTERS, $"QuickBooksClientTargetFactory className {className}, [{window.RealWindowClassName}]");

                // This is an exact, case-sensitive match; only after it passes is the virtual type
                // name fetched, which is the second check.
                if (className.Equals(GRID_CLASSNAME))
                {
                    string typeName = this.GetVirtualWindowTypeName(window);
                    Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.ADAPTERS, $"QuickBooksClientTargetFactory typeName {typeName} | {window.Handle:X8}");

                    if (typeName.Equals(GRID_TYPENAME))
                    {
                        Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.ADAPTERS, "QuickBooksClientTargetFactory GRID_TYPENAME");
                        result = this.TargetContainer.CreateTarget(typeof(MauiFormTaget));

                        // The pattern test skips setup if the container returns null or some other
                        // type.
                        if (result is MauiFormTaget grid)
                        {
                            Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.ADAPTERS, "QuickBooksClientTargetFactory GRID_INIT_START");
                            // Initialize runs first because InitializeVirtual reads mUri and
                            // mContainerHelper.InvokeManager, which it does not set itself.
                            grid.Initialize(window.Handle, this.VirtualBroker, this.InvokeManager, GenericEventsSupport.VirtualAndMsaa);
                            grid.InitializeVirtual();
                            Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.ADAPTERS, "QuickBooksClientTargetFactory GRID_INIT_END");
                        }
                    }
                }
            }
        }

        return result;
    }

    protected override FileToInject[] VirtualTranslatorFilesToInject
    {
        // A new one-element array is built on each read.
        get { return [new(TRANSLATOR_FILENAME, true)]; }
    }
}
