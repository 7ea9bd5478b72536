/*
 * Reads and writes the string Text property of selected WPF controls by reflection. Supports
 * accepts a non-Window Control only when it is an instance of a whitelisted type. On the first
 * Supports call, that whitelist is built lazily from the broker's express native type names.
 * GetText and SetText resolve the control behind an ObjectUri and then use a public, non-indexed
 * Text property of type string.
 */
namespace RaltaRix.Translators.DotNet.WPF.Translators
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;

    using RaltaRix.Adapters.DotNet.Interfaces;
    using RaltaRix.Translators.DotNet.Virtual;
    using RaltaRix.Virtual.Interfaces;

    using Torrovio.Interop;
    using Torrovio.Remoting;

    public class WPFControlTranslator : WPFFrameworkElementTranslator
    {
        private readonly CVirtualBroker mBroker;

        /// <summary>
        /// Set only after every broker type name has been processed, so the whitelist is built once
        /// per translator instance.
        /// </summary>
        private bool mWhiteListInitialized;

        private readonly List<Type> mWhitelistedTypes = new List<Type>();

        public WPFControlTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
            mBroker = virtualBroker;
        }

        public override bool Supports(object o)
        {
            if (o == null || !(o is Control))
            {
                return false;
            }

            // Window derives from Control, so it must be rejected here even if a whitelisted type
            // would match it.
            if (o is Window)
            {
                return false;
            }

            // The whitelist stays empty until this first call, which fills it.
            InitiaizeWhitelist();

            foreach (var t in mWhitelistedTypes)
            {
                // IsInstanceOfType also matches subclasses and implemented interfaces, so
                // whitelisting one base type accepts every control derived from it.
                if (t.IsInstanceOfType(o))
                {
                    return true;
                }
            }

            return false;
        }

        public override string GetText(ref ObjectUri o)
        {
            var control = GetUIElement<Control>(o);
            if (control == null)
            {
                throw new ArgumentNullException("o");
            }

            // Passing string as the return type and an empty index list matches only a non-indexed
            // Text property of type string, so a Text property of another type is treated as
            // absent.
            PropertyInfo textProperty = control.GetType().GetProperty("Text", typeof(string), new Type[0]);
            if (textProperty == null)
            {
                throw new ApplicationException("Control does not have a Text property");
            }

            return (string) textProperty.GetValue(control, null);
        }

        public override void SetText(ref ObjectUri o, string value)
        {
            var control = GetUIElement<Control>(o);
            if (control == null)
            {
                throw new ArgumentNullException("o");
            }

            PropertyInfo textProperty = control.GetType().GetProperty("Text", typeof(string), new Type[0]);
            if (textProperty == null)
            {
                throw new ApplicationException("Control does not have a Text property");
            }

            textProperty.SetValue(control, value, null);
        }

        private void InitiaizeWhitelist()
        {
            if (mWhiteListInitialized)
            {
                return;
            }

            foreach (var expressNativeType in mBroker.ExpressNativeTypes)
            {
                var type = ResolveType(expressNativeType, false);
                // A name that cannot be resolved is logged as an error and skipped, so one bad
                // name does not stop the others from being whitelisted.
                if (type != null)
                {
                    mWhitelistedTypes.Add(type);

                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "WPFControlTranslator - Whitelisting Type: '" + expressNativeType + "'");
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "WPFControlTranslator - Unable to resolve Express Native Type: '" + expressNativeType + "'");
                }
            }

            mWhiteListInitialized = true;
        }
    }
}
