/*
 * Moves a value across a property-to-property link. PullValue reads the source member from the
 * source host, and PushValue writes a value to the target member; both pass the value through
 * ConvertValue. ConvertValue works out a conversion strategy once, from the two property types. It
 * caches that strategy in mConvertType, along with the types and any TypeConverter, and reuses it
 * on every later call. Either host can be replaced for one execution through the local stack,
 * keyed by host id. Each pull and push is recorded as a playback data step with a cached
 * sensitivity flag, and may pause for a debugger interrupt and a configured delay.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using RaltaRix.ComponentModel;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection.SystemMembers;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Configuration;

namespace RaltaRix.Automation.Links
{
    /// <summary>
    /// Concrete member implementation of <see cref="IPropertyLink"/>.
    /// </summary>
    public class PropertyLink : BaseLink
    {
        #region Private Fields

        #region Converters

        /// <summary>
        /// Cached conversion strategy. Unknown means ConvertValue has not yet worked it out; once
        /// set, it does not change for this link.
        /// </summary>
        private ConvertType mConvertType = ConvertType.Unknown;

        #endregion

        private readonly IPlaybackLogger mPlaybackLogger;
        private readonly RaltaRix.Services.ISensitiveDataService mSensitiveDataService;
        /// <summary>
        /// Each converter is fetched only on the branch that needs it and is used only by the
        /// matching switch case.
        /// </summary>
        private TypeConverter mSourceConverter;
        private TypeConverter mTargetConverter;
        /// <summary>
        /// Types used for conversion. They stay object until the first ConvertValue call replaces
        /// them.
        /// </summary>
        private Type mTargetType = typeof (object);
        private Type mSourceType = typeof (object);
        /// <summary>
        /// Cached answer of IsSensitive; null until the first call.
        /// </summary>
        private bool? mIsSensitve;
        private readonly IRuntimeConfigService mRuntimeConfigService;

        #endregion

        /// <summary>
        /// Propagating is raised with the incoming value before conversion, and Propagated with the
        /// converted value after it.
        /// </summary>
        public event PropagateEventHandler Propagating;
        public event PropagateEventHandler Propagated;

        public PropertyInfo SourceProperty { get; private set; }

        public PropertyInfo TargetProperty { get; private set; }

        public bool AutoPropagate { get; private set; }

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyLink"/> class.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="runtimeLink">The bootstrap link.</param>
        /// <exception cref="ArgumentNullException">An <see cref="ArgumentNullException"/> is thrown when <paramref name="serviceProvider"/> is null.</exception>
        public PropertyLink(IServiceProvider serviceProvider, RuntimeLink runtimeLink) : base(runtimeLink)
        {
            if (serviceProvider == null) throw new ArgumentNullException(nameof(serviceProvider));

            // Both members must already be resolved to PropertyInfo, so the RuntimeLink has to
            // have gone through fixup first. Otherwise the constructor throws
            // NullReferenceException.
            SourceProperty = SourceMember as PropertyInfo;
            if (SourceProperty == null)
            {
                throw new NullReferenceException("Source PropertyInfo cannot be null.");
            }

            TargetProperty = TargetMember as PropertyInfo;
            if (TargetProperty == null)
            {
                throw new NullReferenceException("Target PropertyInfo cannot be null.");
            }

            mPlaybackLogger = serviceProvider.GetService<IPlaybackLogger>(true);
            mSensitiveDataService = serviceProvider.GetService<RaltaRix.Services.ISensitiveDataService>(true);
            // The runtime config service comes from the automator's Site, not from the provider
            // passed in, so the automator has to be a sited Component.
            mRuntimeConfigService = ((Component)mAutomator).Site.GetService<IRuntimeConfigService>(true);
        }
        #endregion

        #region Public/Protected Methods

        #region Propagation

        protected object ConvertValue(object sourceValue)
        {
            // Raised before anything else, so handlers see the raw value even when conversion then
            // fails.
            if (Propagating != null)
            {
                Propagating(this, new PropagateEventArgs(sourceValue));
            }

            // LogBeforeExecution has to be non-null because its Length is read; an empty string
            // means no trace.
            if (mRuntimeLink.LogBeforeExecution.Length > 0)
            {
                Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.AUTOMATION, mAutomator, mRuntimeLink.LogBeforeExecution);
            }

            //-----------------------------------------------
            // Value conversion
            //-----------------------------------------------
            object targetValue = null;
            try
            {
                // A cast type that the source host reports for this member wins over everything
                // else. The value is converted straight to that type and returned, which skips the
                // cached strategy, the Propagated event and the after-log.
                Type castType = SourceHost.GetCastType(SourceMember.Name);
                if (castType != null)
                {
                    return ConvertHelper.ConvertTo(sourceValue, castType, true);
                }

                ConvertType convertType = mConvertType;
                // On the first call only, the strategy is computed under a lock on this link and
                // stored, so later calls go straight to the switch.
                if (convertType == ConvertType.Unknown)
                {
                    lock (this)
                    {
                        //--------------------------------
                        // Establish source and target types for conversion
                        //--------------------------------
                        mSourceType = RaltaRix.Design.BehaveAsTypeAttribute.GetPropertyType(SourceProperty);
                        // The types come through BehaveAsTypeAttribute, which may give a type
                        // other than the declared PropertyType.
                        mTargetType = RaltaRix.Design.BehaveAsTypeAttribute.GetPropertyType(TargetProperty);

                        // try setting the source type to the instance type to help with casting.
                        // This was required to address issue #822
                        if (SourceProperty is ThisPropertyInfo &&
                            SourceHost.InstanceType != null)
                        {
                            // For a ThisPropertyInfo member, the host's runtime instance type
                            // replaces the declared one.
                            mSourceType = SourceHost.InstanceType;
                        }

                        // try setting the target type to the instance type to help with casting.
                        // This was required to address issue #822
                        if (TargetProperty is ThisPropertyInfo &&
                            TargetHost.InstanceType != null)
                        {
                            mTargetType = TargetHost.InstanceType;
                        }

                        // By-ref types such as Int32& are reduced to their element type, Int32, so
                        // the comparisons below see the plain type.
                        if (mSourceType.IsByRef) mSourceType = mSourceType.GetElementType();
                        if (mTargetType.IsByRef) mTargetType = mTargetType.GetElementType();

                        //--------------------------------
                        // lowercase time for our real convert type
                        //--------------------------------
                        convertType = ConvertType.Invalid;
                        // Checks run in order and the first match wins: identical types, a dynamic
                        // target flagged for no conversion, assignable types, IConvertible
                        // support, enum support, a target converter that can read the source type,
                        // then a source converter that can write the target type. For example, a
                        // string source feeding an object target fails the first test, but
                        // object.IsAssignableFrom(string) is true, so SameType is chosen and the
                        // value passes through unchanged.
                        if (mTargetType == mSourceType)
                        {
                            convertType = ConvertType.SameType;
                        }
                        else if (TargetProperty is DynamicPropertyInfo && ((DynamicPropertyInfo)TargetProperty).NoInputConvesion)
                        {
                            convertType = ConvertType.NoConversion;
                        }
                        else if (mTargetType.IsAssignableFrom(mSourceType))
                        {
                            convertType = ConvertType.SameType;
                        }
                        else if (ConvertHelper.IConvertibleSupported(mSourceType, mTargetType, true))
                        {
                            convertType = ConvertType.IConvertible;
                        }
                        else if (ConvertHelper.EnumSupported(mSourceType, mTargetType))
                        {
                            convertType = ConvertType.Enum;
                        }
                        else
                        {
                            // Define Converter in dependency property now in class definition
                            mTargetConverter = ComponentModel.Descriptor.GetConverter(mTargetType);
                            if ((mTargetConverter != null) && (mTargetConverter.CanConvertFrom(mSourceType)))
                            {
                                convertType = ConvertType.TargetConvert;
                            }
                            else
                            {
                                mSourceConverter = ComponentModel.Descriptor.GetConverter(mSourceType);
                                if ((mSourceConverter != null) && (mSourceConverter.CanConvertTo(mTargetType)))
                                {
                                    convertType = ConvertType.SourceConvert;
                                }
                            }
                        }

                        //--------------------------------
                        // we have to check for these two cases here because the invalid status will 
                        // also throw an exception
                        //--------------------------------
                        if (convertType == ConvertType.Invalid && SourceProperty.PropertyType == typeof(Object))
                        {
                            // Two cases turn Invalid into ImplicitCast, and in both the value
                            // passes through as is. One is a source declared as object; the other
                            // is a source type that ConvertHelper reports as implicitly
                            // implementing the target interface. Both tests use the declared
                            // PropertyType, not the adjusted types.
                            convertType = ConvertType.ImplicitCast;
                        }
                        if (convertType == ConvertType.Invalid && TargetProperty.PropertyType.IsInterface)
                        {
                            if (ConvertHelper.ImplictlyImplements(SourceProperty.PropertyType, TargetProperty.PropertyType))
                            {
                                convertType = ConvertType.ImplicitCast;
                            }
                        }

                        // Written after the types and converters that the chosen strategy depends
                        // on.
                        mConvertType = convertType;
                    }
                }

                //--------------------------------
                // convert type was previously set
                //--------------------------------
                switch (convertType)
                {
                    case ConvertType.SameType:
                        targetValue = sourceValue;
                        break;

                    case ConvertType.SourceConvert:
                        // mSourceConverter is assigned only when this strategy is chosen.
                        targetValue = mSourceConverter.ConvertTo(sourceValue, mTargetType);
                        break;

                    case ConvertType.TargetConvert:
                        targetValue = mTargetConverter.ConvertFrom(sourceValue);
                        break;

                    case ConvertType.IConvertible:
                        // A null source value fails here and ends up as a PropagationException.
                        targetValue = ((IConvertible)sourceValue).ToType(mTargetType, null);
                        break;

                    case ConvertType.Enum:
                        targetValue = ConvertHelper.ConvertEnum(sourceValue, mSourceType, mTargetType);
                        break;

                    case ConvertType.ImplicitCast:
                        targetValue = sourceValue;
                        break;

                    case ConvertType.NoConversion:
                        targetValue = sourceValue;
                        break;
                    #region Exceptions...

                    // Invalid and Unknown throw inside the try, so callers receive them wrapped as
                    // PropagationException like any other failure.
                    case ConvertType.Invalid:
                        throw new InvalidConversionException("Could not find valid type converter.");

                    case ConvertType.Unknown:
                        throw new InvalidConversionException("Error:  Link's convert type cannot be unknown.");

                        #endregion
                }
            }
            #region Exceptions...

            catch (Exception error)
            {
                string errValue;
                if (sourceValue == null)
                {
                    // A null value is shown as <NULL> in the message.
                    errValue = "<NULL>";
                }
                else
                {
                    errValue = sourceValue.ToString();
                }

                // Each name joins the base link's host name with the property name, giving
                // owner.member for each end.
                string sName = mSourceName + "." + SourceProperty.Name;
                string tName = mTargetName + "." + TargetProperty.Name;

                string errMessage = $"Unexpected error propagating data ({errValue}) between source ({sName}) and target ({tName}). \r\n\r\n{error.Message}";

                // The original exception is kept as the inner exception.
                throw new PropagationException(errMessage, error);
            }

            #endregion

            if (Propagated != null)
            {
                // Reached only through the switch; the cast-type path has already returned.
                Propagated(this, new PropagateEventArgs(targetValue));
            }

            if (mRuntimeLink.LogAfterExecution.Length > 0)
            {
                Diagnostics.Diagnostic.TraceInfo(Diagnostics.TraceCategory.AUTOMATION, mAutomator, mRuntimeLink.LogAfterExecution);
            }

            return targetValue;
        }

        /// <summary>
        /// A host object placed on the execution's local stack under the target host id replaces
        /// the link's own target host, for this call only.
        /// </summary>
        protected IConnectableHost GetTargetHost(ExecutionEventArgs executionArgs)
        {
            if (executionArgs.LocalStack.ExistsOnStack(TargetHostId))
            {
                return (IConnectableHost) executionArgs.LocalStack.GetLocal(TargetHostId);
            }
            return TargetHost;
        }

        /// <summary>
        /// The same stack override rule, applied to the source end.
        /// </summary>
        protected IConnectableHost GetSourceHost(ExecutionEventArgs executionArgs)
        {
            if (executionArgs.LocalStack.ExistsOnStack(SourceHostId))
            {
                return (IConnectableHost) executionArgs.LocalStack.GetLocal(SourceHostId);
            }
            return SourceHost;
        }

        #endregion

        /// <summary>
        /// Pulls the value.
        /// </summary>
        /// <param name="executionArgs">The execution args.</param>
        /// <returns></returns>
        public object PullValue(ExecutionEventArgs executionArgs)
        {
            // With a debugger attached the link may pause here. If the link has been disposed by
            // then, null is returned and nothing is read.
            if (Debugger != null && Debugger.IsAttached)
            {
                InterruptService?.Interrupt(this, this.RuntimeLink.PartId, false, executionArgs.GetHashCode(), false, false);
                if (IsDisposed) return null;
            }

            // Delay in milliseconds from the runtime configuration, read on every pull; zero or
            // less means no pause.
            int delayTimeMilliseconds = mRuntimeConfigService.GetRuntimeConfigModel().AppSettings.ExecutionDelay;
            if (delayTimeMilliseconds > 0)
                Thread.Sleep(delayTimeMilliseconds);

            IConnectableHost sourceHost = GetSourceHost(executionArgs);
            // Reads the source member by name from the effective source host, which may have come
            // from the local stack.
            var sourceValue = sourceHost.GetDataValue(SourceMember.Name, executionArgs);

            PlaybackStepInfo stepInfo = new PlaybackStepInfo()
            {
                AutomationId = AutomationId,
                PartId = this.RuntimeLink.PartId,
                Description = "Pull: " + GetLinkDescription(),
                SessionId = executionArgs.InnerMostArgs.SessionId.ToString(),
                ThreadId = Thread.CurrentThread.ManagedThreadId,
                ExecutionArgsHashCode = executionArgs.GetHashCode()
            };
            // The raw value is recorded before conversion, flagged according to IsSensitive.
            mPlaybackLogger.AddDataStep(stepInfo, sourceValue, IsSensitive(executionArgs));

            return ConvertValue(sourceValue);

        }

        /// <summary>
        /// Pushes the specified value.
        /// </summary>
        /// <param name="value">The value to push.</param>
        /// <param name="executionArgs">The execution args.</param>
        public void PushValue(object value, ExecutionEventArgs executionArgs)
        {
            // Hosts that require execution are never written by a push. The check uses the link's
            // own target host, not a stack override.
            if (TargetHost.RequiresExecution) return;

            // interrupt so we can see the value on the source before we modify the value
            InterruptService?.Interrupt(this, this.RuntimeLink.PartId, false, executionArgs.GetHashCode(), false, false);

            // Unlike in PullValue, the interrupt above happens whether or not a debugger is
            // attached, as long as an interrupt service exists.
            PlaybackStepInfo stepInfo = new PlaybackStepInfo()
            {
                AutomationId = AutomationId,
                PartId = this.RuntimeLink.PartId,
                Description = "Push: " + GetLinkDescription(),
                SessionId = executionArgs.InnerMostArgs.SessionId.ToString(),
                ThreadId = Thread.CurrentThread.ManagedThreadId,
                ExecutionArgsHashCode = executionArgs.GetHashCode()
            };
            mPlaybackLogger.AddDataStep(stepInfo, value, IsSensitive(executionArgs));

            // Pushes take their delay from ExecutionConfigSettings, not from the runtime
            // configuration used by pulls.
            Thread.Sleep(ExecutionConfigSettings.GetExecutionDelay());

            // Conversion runs before the target host is looked up, so a failed conversion leaves
            // the target untouched.
            object convertedValue = ConvertValue(value);
            IConnectableHost targetHost = GetTargetHost(executionArgs);
            targetHost.SetDataValue(TargetMember.Name, convertedValue, executionArgs);
        }

        /// <summary>
        /// Compose an assitive playback description for this link
        /// </summary>
        /// <returns></returns>
        private string GetLinkDescription()
        {
            // Yields text such as host.Source → host.Target, where each side is the host's
            // playback description plus the member name.
            string separator = "→";
            string sourceDescription = GetHostLinkDescription(SourceHost, SourceProperty);
            string targetDescription = GetHostLinkDescription(TargetHost, TargetProperty);
            return $"{sourceDescription} {separator} {targetDescription}";
        }

        private string GetHostLinkDescription(IConnectableHost host, PropertyInfo propertyInfo)
        {
            string hostDesc = host.GetPlaybackDescription(false);
            // Mutable members show their alias name instead of the property name.
            string memberName = propertyInfo is IMutableMember mutableMember
                                    ? mutableMember.AliasName
                                    : propertyInfo.Name;
            return hostDesc + "." + memberName;
        }

        /// <summary>
        /// Returns a value indicating if the member being accessed is sensitve
        /// </summary>
        /// <param name="executionArgs"></param>
        /// <returns></returns>
        private bool IsSensitive(ExecutionEventArgs executionArgs)
        {
            // compute this once in the block below, because many reasons can cause the 
            // link to yield data with sensitivity
            if (mIsSensitve.HasValue)
                return mIsSensitve.Value;

            // the link itself may be flagged as sensitive
            if (this.RuntimeLink.Sensitive)
            {
                // Checks run from the link flag, through the member-level checks, to the host
                // instances for these execution args. The first positive answer is cached and
                // returned on every later call, even for other execution args.
                mIsSensitve = true; // cache it
                return true;
            }
            // maybe the source property is sensitive
            if (mSensitiveDataService.IsSensitive(SourceHostId, SourceMember))
            {
                mIsSensitve = true; // cache it
                return true;
            }
            // maybe the target property is sensitive
            if (mSensitiveDataService.IsSensitive(TargetHostId, TargetMember))
            {
                mIsSensitve = true; // cache it
                return true;
            }
            // maybe the instance is a component and it is flagged sensitive
            if (SourceHost.GetInstance(executionArgs) is IComponent sourceInstance && 
                mSensitiveDataService.IsSensitive(sourceInstance))
            {
                mIsSensitve = true; // cache it
                return true;
            }
            // maybe the instance is a component and it is flagged sensitive
            if (TargetHost.GetInstance(executionArgs) is IComponent targetInstance &&
                mSensitiveDataService.IsSensitive(targetInstance))
            {
                mIsSensitve = true; // cache it
                return true;
            }
            // A negative answer is cached too, so sensitivity flagged later is not picked up by
            // this link.
            mIsSensitve = false; // cache it
            return false;
        }
        #endregion

        /// <summary>
        /// Strategies that ConvertValue can choose. Unknown is the starting value meaning not yet
        /// computed, and Invalid means no way to convert was found.
        /// </summary>
        private enum ConvertType
        {
            SameType = 0,
            SourceConvert = 1,
            TargetConvert = 2,
            IConvertible = 3,
            Enum = 4,
            ImplicitCast = 5,
            Invalid = 6,
            NoConversion = 7,
            Unknown = 8
        }
    }

    /// <summary>PropagateEventArgs class</summary>
    public class PropagateEventArgs : EventArgs
    {
        private object mPropagatingValue;

        /// <summary>
        /// Carries the raw value for Propagating and the converted value for Propagated; the value
        /// cannot change after construction.
        /// </summary>
        public PropagateEventArgs(object propagatingValue)
        {
            mPropagatingValue = propagatingValue;
        }

        public object PropagatingValue
        {
            get { return mPropagatingValue; }
        }
    }
}
