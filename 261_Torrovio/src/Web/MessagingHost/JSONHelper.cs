/*
 * Turns JSON text from the messaging host into values the remoting layer uses, along two paths.
 * ProcessInvokeResult parses an invoke result and, through HandleInvokeResultObject and
 * MarshalSuccessInvokeResult, routes each JSON shape to a marshaller that writes a typed value or
 * an error text into the caller's FastInvokeMessage. ProcessEventRaise parses an event and
 * dispatches it by message type to handlers that call IVirtualEventRaise. Two static fields hold
 * state between calls: a lazily created window finder, and a map from window object id to uri.
 * Control-created events fill that map, and control-destroyed events and HandleStopping read and
 * empty it.
 */
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Web.Universal.Common;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrovio.Remoting;
using Torrovio.Remoting.InvokeStructs;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime;
using Torrovio.Web.MessagingHost;
using Torrovio.Web.MessagingHost.Messaging;

namespace Torrovio.Web.MessagingHost
{
    /// <summary>
    /// The class contains only static methods to perform JSON management
    /// required by the MessagingHost.
    /// </summary>
    public static class JSONHelper
    {
        /// <summary>
        /// Prefix for the MethodName constants that tag trace entries and error messages, e.g.
        /// "JSONHelper.ProcessInvokeResult".
        /// </summary>
        private const string ClassName = nameof(JSONHelper);
        /// <summary>
        /// Property name looked up case-insensitively in object references, both inside arrays and
        /// in single raltarix_ObjectData results.
        /// </summary>
        private const string IS_NULL = "isNull";
        /// <summary>
        /// MarshalArray compares the isNull property's string form to this value with ordinal ==,
        /// so only the exact text "True" counts; a JSON boolean true converts to that text, but a
        /// JSON string "true" does not match.
        /// </summary>
        private const string TRUE = "True";

        /// <summary>
        /// Created once, on the first control-created event that carries a windowDescriptor, and
        /// reused for every later lookup; null until then.
        /// </summary>
        private static IBrowserWindowFinder sWindowFinder;

        /// <summary>
        /// Entry point for invoke results. Every outcome, whether a value, a null, or an error
        /// text, is written through SetReturnMessage on the same ref parameter, which is handed
        /// down unchanged through all the helpers below.
        /// </summary>
        public static void ProcessInvokeResult(string invokeResultJson, ref FastInvokeMessage fastInvokeMessage)
        {
            const string MethodName = ClassName + ".ProcessInvokeResult";
            // Null or empty input returns at once with an error text and is never handed to the
            // JSON parser.
            if (string.IsNullOrEmpty(invokeResultJson))
            {
                fastInvokeMessage.SetReturnMessage("invoke result JSON is null or empty string", MethodName);
                return;
            }

            // The try covers the whole marshalling chain as well as the parse, so a failed token
            // cast, an invalid DateTime such as month 13, or malformed JSON all end in the catch
            // below.
            try
            {
                // Valid JSON that is not an object, such as an array or a bare number, yields a
                // non-JObject token; the as-cast turns it into null, which takes the else branch.
                JObject invokeResultObject = JsonConvert.DeserializeObject(invokeResultJson) as JObject;
                if (invokeResultObject != null)
                {
                    HandleInvokeResultObject(invokeResultObject, ref fastInvokeMessage);
                }
                else
                {
                    fastInvokeMessage.SetReturnMessage("Deserialize on invoke result JSON returned null", MethodName);
                }
            }
            catch (Exception exception)
            {
                // The full JSON text is traced alongside the exception, and the exception itself
                // is then passed to SetReturnMessage.
                Tracing.TraceError(MethodName, "Exception thrown deserializing JSON string '{0}': {1}", invokeResultJson, exception);
                fastInvokeMessage.SetReturnMessage(exception);
            }
        }

        /// <summary>
        /// Reads operationResult and chooses the branch: Success marshals the invokeResult
        /// property; NonExceptionError and Exception report exceptionMessage. A missing
        /// operationResult, or any other enum value, leaves fastInvokeMessage as it was.
        /// </summary>
        private static void HandleInvokeResultObject(JObject invokeResultObject, ref FastInvokeMessage fastInvokeMessage)
        {
            const string MethodName = ClassName + ".HandleInvokeResultObject";
            JToken operationResult;
            // Property lookups throughout use InvariantCultureIgnoreCase, so "OperationResult" and
            // "operationresult" both match the enum member name.
            if (invokeResultObject.TryGetValue(
                nameof(InvokeResultProperty.operationResult),
                StringComparison.InvariantCultureIgnoreCase,
                out operationResult))
            {
                // The token is read as an int and cast to the enum; a token that cannot convert to
                // int throws and is caught in ProcessInvokeResult.
                var opResult = (OperationResult)(int)operationResult;
                switch (opResult)
                {
                    case OperationResult.Success:
                    {
                        JToken invokeResult;
                        if (invokeResultObject.TryGetValue(
                            nameof(InvokeResultProperty.invokeResult),
                            StringComparison.InvariantCultureIgnoreCase,
                            out invokeResult))
                        {
                            MarshalSuccessInvokeResult(invokeResult, ref fastInvokeMessage);
                        }
                        else
                        {
                            fastInvokeMessage.SetReturnMessage("Property 'invokeResult' not found for success operation result", MethodName);
                        }
                        break;
                    }
                    // Both failure kinds share one path: the remote message text becomes the
                    // return message.
                    case OperationResult.NonExceptionError:
                    case OperationResult.Exception:
                    {
                        JToken exceptionMessage;
                        if (invokeResultObject.TryGetValue(
                            nameof(InvokeResultProperty.exceptionMessage),
                            StringComparison.InvariantCultureIgnoreCase,
                            out exceptionMessage))
                        {
                            // The remote side supplies no routine name, so a fixed placeholder is
                            // passed in its place.
                            fastInvokeMessage.SetReturnMessage((string)exceptionMessage, "(routine name not provided)");
                        }
                        else
                        {
                            fastInvokeMessage.SetReturnMessage("Property 'exceptionMessage' not found for exception/error operation result", MethodName);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches on the JSON token type: booleans, integers and strings become typed values
        /// directly, objects go to MarshalJsonObject and arrays to MarshalArray. Null, Float, Date
        /// and every other token type fall to the default branch and produce an error text.
        /// MarshalArray also calls this method for each primitive element.
        /// </summary>
        private static void MarshalSuccessInvokeResult(JToken invokeResult, ref FastInvokeMessage fastInvokeMessage)
        {
            const string MethodName = ClassName + ".MarshalSuccessInvokeResult";
            switch (invokeResult.Type)
            {
                case JTokenType.Boolean:
                {
                    bool successBoolean = (bool)invokeResult;
                    fastInvokeMessage.SetReturnMessage(successBoolean, typeof (bool));
                    break;
                }
                case JTokenType.Integer:
                {
                    // .NET JSON implementation parses any JSON integer to a JSON type of Integer instead of
                    // discriminating between I4 or I8.  Resolve by marshaling any value larger than Int32.MaxValue to
                    // int64, any other value to i32
                    long successLong = (long)invokeResult;
                    // Worked example: 3000000000 exceeds 2147483647 and is returned as long; 5 and
                    // -7 take the else branch and are returned as int.
                    if (successLong > int.MaxValue)
                    {
                        fastInvokeMessage.SetReturnMessage(successLong, typeof (long));
                    }
                    else
                    {
                        fastInvokeMessage.SetReturnMessage((int)invokeResult, typeof (int));
                    }
                    break;
                }
                case JTokenType.String:
                {
                    string successString = (string) invokeResult;
                    fastInvokeMessage.SetReturnMessage(successString, typeof (string));
                    break;
                }
                // Objects carry a raltarixType discriminator that selects the concrete marshaller.
                case JTokenType.Object:
                {
                    MarshalJsonObject(invokeResult, ref fastInvokeMessage);
                    break;
                }
                // Arrays may mix object references, null markers and primitives; see MarshalArray.
                case JTokenType.Array:
                {
                    MarshalArray(invokeResult, ref fastInvokeMessage);
                    break;
                }
                default:
                {
                    fastInvokeMessage.SetReturnMessage(
                            string.Format("Unable to marshal JToken type {0}", invokeResult.Type), MethodName);
                    break;
                }
            }
        }

        /// <summary>
        /// Builds a List&lt;object&gt; from a JSON array, one entry per element. An object element
        /// becomes an IPC_VARIANT object reference, or null when its isNull property reads "True".
        /// A primitive element is marshalled on a throwaway message and its Result is kept. Any
        /// other element, such as a nested array, stops the whole conversion with an error text.
        /// </summary>
        private static void MarshalArray(JToken invokeResult, ref FastInvokeMessage fastInvokeMessage)
        {
            const string MethodName = ClassName + ".MarshalArray";
            // Elements are appended in source order, so indexes match the JSON array; an empty
            // JSON array produces an empty array result.
            var array = new List<object>();
            JArray jsonArray = invokeResult as JArray;
            if (jsonArray != null)
            {
                foreach (var element in jsonArray)
                {
                    JObject jObjectElement = element as JObject;
                    if (jObjectElement != null)
                    {
                        bool isNull = false;
                        JToken isNullProperty;
                        // A missing isNull property leaves isNull false, so the element is treated
                        // as an object reference.
                        if (jObjectElement.TryGetValue(IS_NULL ,StringComparison.InvariantCultureIgnoreCase, out isNullProperty))
                        {
                            isNull = (string)isNullProperty == TRUE;
                        }
                        if (!isNull)
                        {
                            //handle array of objects -- object data only for current contract
                            IPC_VARIANT ipcVariant;
                            string error;
                            // The first element that fails conversion returns from the method, so
                            // no partial array is ever reported.
                            if (GetObjectRefAsVariant(element as JObject, fastInvokeMessage.Uri, out ipcVariant, out error))
                            {
                                array.Add(ipcVariant);
                            }
                            else
                            {
                                fastInvokeMessage.SetReturnMessage(error, MethodName);
                                return;
                            }
                        }
                        else
                        {
                            //handle null object in array
                            array.Add(null);
                        }
                    }
                    else if (element is JValue)
                    {
                        // handle array of primitives
                        var response = new FastInvokeMessage();
                        // A fresh message holds the primitive's result so that the caller's
                        // message is not overwritten for each element; only response.Result is
                        // copied into the list.
                        MarshalSuccessInvokeResult(element as JValue, ref response);
                        array.Add(response.Result);
                    }
                    else
                    {
                        // Not one of our supported types
                        fastInvokeMessage.SetReturnMessage(
                            string.Format("Array element type JObject expected, but {0} found", element.GetType()),
                            MethodName);
                        // Returning here skips the SetReturnMessage for the array below, so the
                        // error text is the final outcome.
                        return;
                    }
                }

                // Reached only when every element converted; the collected objects are reported as
                // one array value.
                fastInvokeMessage.SetReturnMessage(array.ToArray(), typeof (IPC_VARIANT[]));
            }
            else
            {
                fastInvokeMessage.SetReturnMessage("Array JToken type could not be cast to JArray", MethodName);
            }
        }

        /// <summary>
        /// Chooses a marshaller by the raltarixType string, compared case-sensitively by the
        /// switch. An object without raltarixType, or with a value not listed below, leaves
        /// fastInvokeMessage untouched.
        /// </summary>
        private static void MarshalJsonObject(JToken invokeResult, ref FastInvokeMessage fastInvokeMessage)
        {
            var jObject = invokeResult as JObject;
            JToken raltarixTypeToken;

            // The property-name lookup itself is case-insensitive, even though the value
            // comparison in the switch is not.
            if (jObject != null &&
                jObject.TryGetValue("raltarixType", StringComparison.InvariantCultureIgnoreCase, out raltarixTypeToken))
            {
                var raltarixType = (string)raltarixTypeToken;
                switch (raltarixType)
                {
                    case "raltarix_ObjectData":
                        // Object references
                    {
                        MarshalObjectRef(jObject, ref fastInvokeMessage);
                        break;
                    }
                    case "raltarix_Point":
                    {
                        MarshalPoint(jObject, ref fastInvokeMessage);
                        break;
                    }
                    case "raltarix_Rectangle":
                    {
                        MarshalRectangle(jObject, ref fastInvokeMessage);
                        break;
                    }
                    case "raltarix_LargeString":
                    {
                        MarshalLargeString(jObject, ref fastInvokeMessage);
                        break;
                    }
                    case "raltarix_DateTime":
                    {
                        MarshalDateTime(jObject, ref fastInvokeMessage);
                        break;
                    }
                    case "raltarix_Char":
                    {
                        MarshalSingleChar(jObject, ref fastInvokeMessage);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Passes the token text and the message Id to LargeStringMemoryManager.AllocateBuffer,
        /// then returns the path it yields as a string variant rather than the token text itself.
        /// </summary>
        private static void MarshalLargeString(JObject result, ref FastInvokeMessage fastInvokeMessage)
        {
            JToken token;
            if (!result.TryGetValue("token", StringComparison.InvariantCultureIgnoreCase, out token))
            {
                fastInvokeMessage.SetReturnMessage(
                        $"token property of raltarix_LargeString missing.  URI:{fastInvokeMessage.Uri}",
                        nameof(JSONHelper) + ".MarshalLargeString");
                return;
            }

            string path;
            // The message Id goes in as a string alongside the token text; on a false return no
            // variant is built and an error text that includes the uri is returned instead.
            if (!LargeStringMemoryManager.AllocateBuffer(token.ToString(), fastInvokeMessage.Id.ToString(), out path))
            {
                fastInvokeMessage.SetReturnMessage(
                        $"failed to allocate memory mapped interop for Large String.  URI:{fastInvokeMessage.Uri}",
                        nameof(JSONHelper) + ".MarshalLargeString");
                return;
            }

            IPC_VARIANT ipcPath = new IPC_VARIANT();
            // SetValue receives the runtime type of path, which is string.
            ipcPath.SetValue(path, path.GetType());
            // Assigned after SetValue, so any vt that SetValue stored is replaced with VT_BSTR.
            ipcPath.vt = global::RaltaRix.Interop.External.COM.VARENUM.VT_BSTR;
            fastInvokeMessage.SetReturnMessage(ipcPath);
        }

        /// <summary>
        /// Needs both x and y; each is cast to int, so a token that cannot convert throws and
        /// reaches the catch in ProcessInvokeResult.
        /// </summary>
        private static void MarshalPoint(JObject pointResult, ref FastInvokeMessage fastInvokeMessage)
        {
            const string methodName = ClassName + ".MarshalPoint";
            JToken x;
            if (pointResult.TryGetValue("x", StringComparison.InvariantCultureIgnoreCase, out x))
            {
                JToken y;
                if (pointResult.TryGetValue("y", StringComparison.InvariantCultureIgnoreCase, out y))
                {
                    fastInvokeMessage.SetReturnMessage(new Point((int)x, (int)y), typeof (Point));
                }
                else
                {
                    fastInvokeMessage.SetReturnMessage($"y property of raltarix_Point missing.  URI:{fastInvokeMessage.Uri}",
                            methodName);
                }
            }
            else
            {
                fastInvokeMessage.SetReturnMessage($"x property of raltarix_Point missing.  URI:{fastInvokeMessage.Uri}",
                        methodName);
            }
        }

        /// <summary>
        /// Looks up x, y, height and width in that order and reports the first one missing. The
        /// Rectangle constructor takes width before height, the reverse of the lookup order.
        /// </summary>
        private static void MarshalRectangle(JObject rectangleResult, ref FastInvokeMessage fastInvokeMessage)
        {
            const string methodName = ClassName + ".MarshalRectangle";
            JToken x;
            if (rectangleResult.TryGetValue("x", StringComparison.InvariantCultureIgnoreCase, out x))
            {
                JToken y;
                if (rectangleResult.TryGetValue("y", StringComparison.InvariantCultureIgnoreCase, out y))
                {
                    JToken height;
                    if (rectangleResult.TryGetValue("height", StringComparison.InvariantCultureIgnoreCase, out height))
                    {
                        JToken width;
                        if (rectangleResult.TryGetValue("width", StringComparison.InvariantCultureIgnoreCase, out width))
                        {
                            fastInvokeMessage.SetReturnMessage(new Rectangle((int)x, (int)y, (int)width, (int)height), typeof (Rectangle));
                        }
                        else
                        {
                            fastInvokeMessage.SetReturnMessage($"width property of raltarix_Rectangle missing.  URI:{fastInvokeMessage.Uri}",
                                    methodName);
                        }
                    }
                    else
                    {
                        fastInvokeMessage.SetReturnMessage($"height property of raltarix_Rectangle missing.  URI:{fastInvokeMessage.Uri}",
                                methodName);
                    }
                }
                else
                {
                    fastInvokeMessage.SetReturnMessage($"y property of raltarix_Rectangle missing.  URI:{fastInvokeMessage.Uri}",
                            methodName);
                }
            }
            else
            {
                fastInvokeMessage.SetReturnMessage($"x property of raltarix_Rectangle missing.  URI:{fastInvokeMessage.Uri}",
                        methodName);
            }
        }

        /// <summary>
        /// A single object reference: an isNull property that converts to true yields a null
        /// return, otherwise the reference fields are read into a variant. Unlike MarshalArray,
        /// this check casts isNull to bool, so a value that cannot convert to bool throws.
        /// </summary>
        private static void MarshalObjectRef(JObject objectRefResult, ref FastInvokeMessage fastInvokeMessage)
        {
            const string MethodName = ClassName + ".MarshalObjectRef";
            string error;
            JToken objectRefIsNullProperty;

            // See if it's possibly a null object reference
            if (objectRefResult.TryGetValue(IS_NULL, StringComparison.InvariantCultureIgnoreCase, out objectRefIsNullProperty) &&
                    (bool)objectRefIsNullProperty)
            {
                // A null reference skips all further field checks, so a null marker needs no
                // brokerId or type names.
                fastInvokeMessage.SetNullReturnMessage();
                return;
            }
            else
            {
                IPC_VARIANT objectRefVariant;
                // On failure, error holds the text of the first property found missing, naming the
                // property and, where the check is made here, the uri.
                if (GetObjectRefAsVariant(objectRefResult, fastInvokeMessage.Uri, out objectRefVariant, out error))
                {
                    fastInvokeMessage.SetReturnMessage(objectRefVariant);
                }
                else
                {
                    fastInvokeMessage.SetReturnMessage(error, MethodName);
                    return;
                }
            }
        }

        /// <summary>
        /// All six parts are required; the first missing one, checked from year down to seconds, is
        /// named in the error. Out-of-range parts, e.g. day 31 in month 2, make the DateTime
        /// constructor throw, which the catch in ProcessInvokeResult handles.
        /// </summary>
        private static void MarshalDateTime(JObject dateTime, ref FastInvokeMessage fastInvokeMessage)
        {
            const string MethodName = ClassName + ".MarshalDateTime";
            JToken year;
            if (dateTime.TryGetValue("year", StringComparison.InvariantCultureIgnoreCase, out year))
            {
                JToken month;
                if (dateTime.TryGetValue("month", StringComparison.InvariantCultureIgnoreCase, out month))
                {
                    JToken day;
                    if (dateTime.TryGetValue("day", StringComparison.InvariantCultureIgnoreCase, out day))
                    {
                        JToken hours;
                        if (dateTime.TryGetValue("hours", StringComparison.InvariantCultureIgnoreCase,out hours))
                        {
                            JToken minutes;
                            if (dateTime.TryGetValue("minutes", StringComparison.InvariantCultureIgnoreCase, out minutes))
                            {
                                JToken seconds;
                                if (dateTime.TryGetValue("seconds", StringComparison.InvariantCultureIgnoreCase, out seconds))
                                {
                                    // No Kind argument is passed, so the resulting DateTime has
                                    // Kind Unspecified.
                                    fastInvokeMessage.SetReturnMessage(
                                            new DateTime((int) year, (int) month, (int) day, (int) hours, (int) minutes,
                                                         (int) seconds),
                                            typeof (DateTime));
                                }else{
                                    fastInvokeMessage.SetReturnMessage($"seconds property of raltarix_DateTime missing.  URI:{fastInvokeMessage.Uri}", MethodName);
                                }
                            }else{
                                fastInvokeMessage.SetReturnMessage($"minutes property of raltarix_DateTime missing.  URI:{fastInvokeMessage.Uri}", MethodName);
                            }
                        }else{
                            fastInvokeMessage.SetReturnMessage($"hours property of raltarix_DateTime missing.  URI:{fastInvokeMessage.Uri}", MethodName);
                        }
                    }else{
                        fastInvokeMessage.SetReturnMessage($"day property of raltarix_DateTime missing.  URI:{fastInvokeMessage.Uri}", MethodName);
                    }
                }else{
                    fastInvokeMessage.SetReturnMessage($"month property of raltarix_DateTime missing.  URI:{fastInvokeMessage.Uri}", MethodName);
                }
            }else{
                fastInvokeMessage.SetReturnMessage($"year property of raltarix_DateTime missing.  URI:{fastInvokeMessage.Uri}", MethodName);
            }
        }

        /// <summary>
        /// Converts the value property with ToObject&lt;char&gt;; a string of more than one
        /// character cannot convert and throws to the catch in ProcessInvokeResult.
        /// </summary>
        private static void MarshalSingleChar(JObject singleChar, ref FastInvokeMessage fastInvokeMessage)
        {
            const string methodName = ClassName + ".MarshalSingleChar";
            JToken charValue;
            if (singleChar.TryGetValue("value", StringComparison.InvariantCultureIgnoreCase, out charValue))
            {
                fastInvokeMessage.SetReturnMessage(charValue.ToObject<char>(), typeof (char));
            }
            else
            {
                fastInvokeMessage.SetReturnMessage($"value property of raltarix_Char missing.  URI:{fastInvokeMessage.Uri}",
                        methodName);
            }
        }

        /// <summary>
        /// Builds an object-reference variant from the target uri, the parent uri and four
        /// type-name strings. It returns true only when error stayed null. targetObjectUri is used
        /// only to label error text and never enters the variant.
        /// </summary>
        private static bool GetObjectRefAsVariant(JObject objectRefResult, IpcUri targetObjectUri, out IPC_VARIANT varObjectRef, out string error)
        {
            // Assigned first so the out parameter is set on every return path, including failures.
            varObjectRef = new IPC_VARIANT();
            IpcUri targetObject;
            // GetUri resets error to null on success, so a later failure must assign a new text
            // for the return value to be false.
            if (GetUri(objectRefResult, "brokerId", "translatorId", "objectId", out targetObject, out error))
            {
                IpcUri parentObject;
                // The parent uri uses the same GetUri rules as the target, so a parent of all
                // zeros gives a zero first component, like a target of all zeros.
                if (GetUri(objectRefResult, "parentBrokerId", "parentTranslatorId", "parentObjectId", out parentObject, out error))
                {
                    JToken virtualInterfaceType;
                    JToken virtualTargetType;
                    JToken nativeType;
                    JToken nativeVersion;

                    if (objectRefResult.TryGetValue("virtualInterfaceTypeName", StringComparison.InvariantCultureIgnoreCase, out virtualInterfaceType))
                    {
                        if (objectRefResult.TryGetValue("virtualTargetTypeName", StringComparison.InvariantCultureIgnoreCase, out virtualTargetType))
                        {
                            if (objectRefResult.TryGetValue("nativeTypeName", StringComparison.InvariantCultureIgnoreCase, out nativeType))
                            {
                                if (objectRefResult.TryGetValue("nativeVersion", StringComparison.InvariantCultureIgnoreCase, out nativeVersion))
                                {
                                    // All six parts are present at this point; the four names are
                                    // cast to string, so a JSON null in any of them gives a null
                                    // string.
                                    varObjectRef.SetObjectRefValueFull(
                                        targetObject, parentObject,
                                        (string) virtualInterfaceType, (string) virtualTargetType,
                                        (string) nativeType, (string) nativeVersion);
                                }
                                else
                                {
                                    error = $"nativeVersion property of raltarix_ObjectData missing.  URI:{targetObjectUri}";
                                }
                            }
                            else
                            {
                                error = $"nativeTypeName property of raltarix_ObjectData missing.  URI:{targetObjectUri}";
                            }
                        }
                        else
                        {
                            error = $"virtualTargetTypeName property of raltarix_ObjectData missing.  URI:{targetObjectUri}";
                        }
                    }
                    else
                    {
                        error = $"virtualInterfaceTypeName property of raltarix_ObjectData missing.  URI:{targetObjectUri}";
                    }
                }
            }

            // A true return means the variant was filled; a false return means error names the
            // first missing property.
            return error == null;
        }

        /// <summary>
        /// Entry point for event messages. The JSON must parse to an object; the message type then
        /// chooses the handler. Parse errors are not caught here and propagate to the caller. Types
        /// with no handler are only traced.
        /// </summary>
        public static void ProcessEventRaise(EventRaiseMessage virtualControlEvent, IVirtualEventRaise eventRaise)
        {
            const string MethodName = ClassName + ".ProcessEventRaise";
            string eventJson = virtualControlEvent.EventJson;
            // An empty event is traced with its message type and dropped without calling any
            // handler.
            if (string.IsNullOrEmpty(eventJson))
            {
                Tracing.TraceError(MethodName, "Empty event JSON string received.  Event type={0}", virtualControlEvent.MessageType);
                return;
            }

            // Non-object JSON, such as an array, turns into null through the as-cast and is traced
            // in the else branch.
            JObject eventObject = JsonConvert.DeserializeObject(eventJson) as JObject;
            if (eventObject != null)
            {
                // Frame and non-frame variants of each event share one handler.
                switch (virtualControlEvent.MessageType)
                {
                    case Messaging.MessageType.FrameControlCreated:
                    case Messaging.MessageType.ControlCreated:
                        HandleControlCreatedEvent(eventObject, eventRaise);
                        break;
                    case Messaging.MessageType.ControlDestroyed:
                    case Messaging.MessageType.FrameControlDestroyed:
                    case Messaging.MessageType.ExternalVirtualControlDestroyed:
                        HandleControlDestroyedEvent(eventObject, eventRaise);
                        break;
                    case Messaging.MessageType.ThrowEvent:
                    case Messaging.MessageType.FrameThrowEvent:
                        HandleThrowEvent(eventObject, eventRaise);
                        break;

                    case Messaging.MessageType.Trace:
                    case Messaging.MessageType.RegisterDocument:
                    case Messaging.MessageType.GetScriptUrl:
                    case Messaging.MessageType.JavaScriptBrokerLoadComplete:
                    case Messaging.MessageType.DocumentUri:
                    // The listed types share the default path: a trace entry and no action.
                    default:
                        Tracing.TraceError(MethodName, "Unsupported MessageType {0}", virtualControlEvent.MessageType);
                        break;
                }
            }
            else
            {
                Tracing.TraceError(MethodName, "DeserializeObject returned null for JSON {0}", eventJson);
            }
        }

        /// <summary>
        /// Sends a destroyed notification for every window uri still in the map, then empties the
        /// map. ToList copies the entries first, so the map is not read while the notifications are
        /// being sent.
        /// </summary>
        public static void HandleStopping(IVirtualEventRaise eventRaise)
        {
            foreach (var windowRec in sWindowIdToUri.ToList())
            {
                eventRaise.SendControlDestroyedNotification(windowRec.Value);
            }
            // Clearing afterwards means a second call sends nothing.
            sWindowIdToUri.Clear();
        }

        private static void HandleControlCreatedEvent(JObject createdEventObject, IVirtualEventRaise eventRaise)
        {
            const string MethodName = ClassName + ".HandleControlCreatedEvent";
            // GetUri overwrites this through its out parameter, so after the calls it holds the
            // text of the first failure, or stays null when everything was found.
            string error = null;

            IpcUri virtualControlUri;
            IpcUri parentVirtualControl;
            if (GetUri(createdEventObject, "uriBrokerId", "uriTranslatorId", "uriObjectId", out virtualControlUri, out error))
            {
                if (GetUri(createdEventObject, "uriParentBrokerId", "uriParentTranslatorId", "uriParentObjectId", out parentVirtualControl, out error))
                {
                    JToken virtualInterfaceTypeName;
                    JToken virtualTargetTypeName;

                    // Optional
                    string nativeObjectBrowserType = "HTMLElement";
                    string nativeObjectBrowserVersion = "0.0.0.0";
                    JToken nativeTypeName;
                    JToken nativeVersion;

                    // The virtual interface name is checked before the target name; the error
                    // reports whichever is missing first.
                    if (createdEventObject.TryGetValue("virtualInterfaceTypeName", StringComparison.InvariantCultureIgnoreCase, out virtualInterfaceTypeName))
                    {
                        if (createdEventObject.TryGetValue("virtualTargetTypeName", StringComparison.InvariantCultureIgnoreCase, out virtualTargetTypeName))
                        {
                            if (createdEventObject.TryGetValue("nativeTypeName", StringComparison.InvariantCultureIgnoreCase, out nativeTypeName))
                            {
                                nativeObjectBrowserType = (string) nativeTypeName;
                            }
                            if (createdEventObject.TryGetValue("nativeVersion", StringComparison.InvariantCultureIgnoreCase, out nativeVersion))
                            {
                                nativeObjectBrowserVersion = (string) nativeVersion;
                            }
                            // A default parent uri is replaced with IpcUri.Empty before it goes
                            // into the notification.
                            if (parentVirtualControl.IsDefault)
                            {
                                parentVirtualControl = IpcUri.Empty;
                            }

                            // the JS wpl can't supply the real HWND in the create message, only for DocumentCreated and WindowCreated; for
                            // those, the BrowserWindowFinder class is used to find the real HWND; this is also true of other browsers, that
                            // don't have window or document.location objects inside a frame; in that case just use plugin-id since this event
                            // will happen at onload time and the associated LOAD window management event will be issued correctly.
                            ResolveHwndForWindowCreatedEvent(createdEventObject, ref virtualControlUri);

                            // Sent only after ResolveHwndForWindowCreatedEvent, so a created
                            // window's uri already carries the handle found for it, or zero.
                            eventRaise.SendControlCreatedNotification(
                                    virtualControlUri,
                                    parentVirtualControl,
                                    (string) virtualInterfaceTypeName,
                                    (string) virtualTargetTypeName,
                                    nativeObjectBrowserType,
                                    nativeObjectBrowserVersion);
                        }
                        else
                        {
                            error =
                                $"virtualTargetTypeName property of VirtualControlCreated message missing.  URI:{virtualControlUri}";
                        }
                    }
                    else
                    {
                        error =
                            $"virtualInterfaceTypeName property of VirtualControlCreated message missing.  URI:{virtualControlUri}";
                    }
                }
            }

            // Every failure path above converges here, so the trace entry is written in one place.
            if (error != null)
            {
                Tracing.TraceError(MethodName, error);
            }
        }

        /// <summary>
        /// Maps a window's object id to the uri sent in its created notification. Entries are added
        /// in ResolveHwndForWindowCreatedEvent, removed when a navigation pseudo-destroy reuses
        /// them, and cleared in HandleStopping. A repeated object id overwrites the earlier entry.
        /// </summary>
        private static readonly Dictionary<ulong, IpcUri> sWindowIdToUri = new Dictionary<ulong, IpcUri>();

        /// <summary>
        /// Runs only when the event carries a windowDescriptor that deserializes to a non-null
        /// object; otherwise the uri is left unchanged. Otherwise it writes the handle found by the
        /// window finder into the uri's TranslatorId and stores the uri in sWindowIdToUri under its
        /// ObjectId.
        /// </summary>
        private static void ResolveHwndForWindowCreatedEvent(JObject createdEventObject, ref IpcUri uri)
        {
            const string MethodName = ClassName + ".ResolveHwndForWindowCreatedEvent";
            JToken windowDescriptorToken;
            if (createdEventObject.TryGetValue("windowDescriptor", StringComparison.InvariantCultureIgnoreCase, out windowDescriptorToken))
            {
                BrowserWindowDescriptor windowDesc = windowDescriptorToken.ToObject<BrowserWindowDescriptor>();
                if (windowDesc != null)
                {
                    // First use creates the finder from MessagingHost.Instance.BrowserType, with
                    // OnTraceEvent as its trace callback.
                    if (sWindowFinder == null)
                    {
                        MessagingHost host = MessagingHost.Instance;
                        sWindowFinder =
                                BrowserWindowFinder.GetBrowserWindowFinder(host.BrowserType, OnTraceEvent, true, false);
                    }
                    IntPtr winHwnd = sWindowFinder.FindBrowserWindow(windowDesc);
                    // The handle's 64-bit value is stored as the TranslatorId; the entry below is
                    // saved even when no window was found and this value is zero.
                    uri.TranslatorId = (ulong) winHwnd.ToInt64();

                    // Save it so we can remap the handle if needed on a navigation event
                    sWindowIdToUri[uri.ObjectId] = uri;

                    // may still not find it and not have a valid HWND
                    if (uri.TranslatorId == (ulong) IntPtr.Zero)
                    {
                        Tracing.TraceWarning(MethodName,
                                          "No matching top-level control HWND found for window with window.id {0}.  HWND will be determined later",
                                          uri.ObjectId);
                    }
                }
            }
        }

        /// <summary>
        /// Callback passed to the window finder; it forwards each message to the Tracing method for
        /// its level. TraceLevel.Off, and any other value, is dropped.
        /// </summary>
        private static void OnTraceEvent(TraceLevel traceLevel, string message)
        {
            switch (traceLevel)
            {
                case TraceLevel.Error:
                    Tracing.TraceError(message);
                    break;
                case TraceLevel.Warning:
                    Tracing.TraceWarning(message);
                    break;
                case TraceLevel.Info:
                    Tracing.TraceInfo(message);
                    break;
                case TraceLevel.Verbose:
                    Tracing.TraceVerbose(message);
                    break;
            }
        }

        /// <summary>
        /// Reads the control uri and sends a destroyed notification for it. When the uri marks a
        /// navigation of a known window, the saved handle is restored first and the map entry is
        /// removed.
        /// </summary>
        private static void HandleControlDestroyedEvent(JObject destroyedEventObject, IVirtualEventRaise eventRaise)
        {
            const string MethodName = ClassName + ".HandleControlDestroyedEvent";
            string error;
            IpcUri virtualControlUri;
            // GetUri turns JSON -1 into UInt64.MaxValue, so the navigation check below matches a
            // message that sends -1 for its broker and translator ids.
            if (GetUri(destroyedEventObject, "uriBrokerId", "uriTranslatorId", "uriObjectId", out virtualControlUri, out error))
            {
                // See if it's a real destroy or a navigation
                if (virtualControlUri.BrokerId == UInt64.MaxValue &&
                    virtualControlUri.TranslatorId == UInt64.MaxValue &&
                    sWindowIdToUri.ContainsKey(virtualControlUri.ObjectId))
                {
                    // It's a pseudo-destroy caused by a navigation; remap the new handle (translatorId) to the original,
                    // which is other than for documents the child windows HWND.
                    IpcUri save = sWindowIdToUri[virtualControlUri.ObjectId];
                    // Only the TranslatorId is taken from the saved uri; the other components of
                    // the incoming uri are kept.
                    virtualControlUri.TranslatorId = save.TranslatorId;
                    // Removing the entry means a later destroy with the same object id is passed
                    // on unchanged.
                    sWindowIdToUri.Remove(virtualControlUri.ObjectId);
                }
                // Sent in both cases, so a navigation also produces a destroyed notification,
                // carrying the restored handle.
                eventRaise.SendControlDestroyedNotification(virtualControlUri);
            }
            else
            {
                Tracing.TraceError(MethodName, error);
            }
        }

        /// <summary>
        /// Needs a uri object, an eventName and an args property, checked in that order; each
        /// missing part is traced and stops the event.
        /// </summary>
        private static void HandleThrowEvent(JObject throwEventObject, IVirtualEventRaise eventRaise)
        {
            const string MethodName = ClassName + ".HandleThrowEvent";
            JToken uriProperty;
            if (throwEventObject.TryGetValue("uri", StringComparison.InvariantCultureIgnoreCase, out uriProperty))
            {
                IpcUri targetUri;
                string error;
                // The nested uri object uses the plain property names brokerId, translatorId and
                // objectId, not the uri-prefixed names of the control events.
                if (GetUri(uriProperty as JObject, "brokerId", "translatorId", "objectId", out targetUri, out error))
                {
                    JToken eventNameToken;
                    if (throwEventObject.TryGetValue("eventName", StringComparison.InvariantCultureIgnoreCase, out eventNameToken))
                    {
                        JToken eventArgsObjectToken;
                        if (throwEventObject.TryGetValue("args", StringComparison.InvariantCultureIgnoreCase, out eventArgsObjectToken))
                        {
                            string eventArgsJson;

                            try
                            {
                                // The args token is serialized back to JSON text so it can be
                                // passed on as a string.
                                eventArgsJson = JsonConvert.SerializeObject(eventArgsObjectToken);
                            }
                            catch
                            {
                                // When serialization fails, the event is still raised, with an
                                // empty args string.
                                eventArgsJson = string.Empty;
                            }
                            eventRaise.ThrowEvent(targetUri, (string)eventNameToken, eventArgsJson);
                        }
                        else
                        {
                            Tracing.TraceError(MethodName, "args property of ThrowEvent message missing.  URI:{0}",
                                            targetUri);
                        }
                    }
                    else
                    {
                        Tracing.TraceError(MethodName, "eventName property of ThrowEvent message missing.  URI:{0}",
                                        targetUri);
                    }
                }
                else
                {
                    Tracing.TraceError(MethodName, error);
                }
            }
            else
            {
                Tracing.TraceError(MethodName, "uri property of ThrowEvent message missing");
            }
        }

        /// <summary>
        /// Reads the three id properties as signed integers and reinterprets them as ulong, so -1
        /// becomes UInt64.MaxValue. It builds a four-part IpcUri whose first part is derived from
        /// those three ids. On success error is null; otherwise it names the first missing property
        /// and uri stays IpcUri.Empty.
        /// </summary>
        private static bool GetUri(JObject uriJObject, string brokerPropertyName, string translatorPropertyName, string objectPropertyName, out IpcUri uri, out string error)
        {
            // Both outs are reset first, so every caller's error and uri come from this call
            // alone.
            error = null;
            uri = IpcUri.Empty;
            JToken brokerId;
            // Lookup order is broker, translator, object; the first missing name is the one
            // reported.
            if (uriJObject.TryGetValue(brokerPropertyName, StringComparison.InvariantCultureIgnoreCase, out brokerId))
            {
                JToken translatorId;
                if (uriJObject.TryGetValue(translatorPropertyName, StringComparison.InvariantCultureIgnoreCase, out translatorId))
                {
                    JToken objectId;
                    if (uriJObject.TryGetValue(objectPropertyName, StringComparison.InvariantCultureIgnoreCase, out objectId))
                    {
                        // Default: broker, translator, object -> 0, 0, object
                        // Plugin:  broker, translator, object -> ulong.MaxValue, ulong.MaxValue, object (to be filled in internally)
                        // Frame:   broker, translator, object -> pid, pid, object          (id filled in by FrameDispatcher)

                        ulong broker = (ulong)(long)brokerId;
                        // Each token is cast to long first, so a JSON number above long.MaxValue
                        // or a non-integer token throws rather than returning false.
                        ulong translator = (ulong)(long)translatorId;
                        ulong obj = (ulong)(long)objectId;
                        ulong newBroker;

                        // Worked example: ids -1, -1, -1 become MaxValue three times, giving a
                        // first part of MaxValue; ids 0, 0, 0 give 0.
                        if (broker == UInt64.MaxValue && translator == UInt64.MaxValue && obj == UInt64.MaxValue)
                        {
                            newBroker = UInt64.MaxValue;
                        }
                        else if (broker == 0 && translator == 0 && obj == 0)
                        {
                            newBroker = 0;
                        }
                        else
                        {
                            // Any other mix of ids, e.g. 0, 0, 42, takes the current process id as
                            // the first part.
                            newBroker = (ulong)Process.GetCurrentProcess().Id;
                        }

                        // The computed value goes first; the three parsed ids follow unchanged in
                        // their original order.
                        uri = new IpcUri(newBroker, broker, translator, obj);
                    }
                    else
                    {
                        error = string.Format("{0} property of raltarix_ObjectData missing. ", objectPropertyName);
                    }
                }
                else
                {
                    error = string.Format("{0} property of raltarix_ObjectData missing. ", translatorPropertyName);
                }
            }
            else
            {
                error = string.Format("{0} property of raltarix_ObjectData missing. ", brokerPropertyName);
            }

            // True exactly when all three properties were found.
            return error == null;
        }

        /// <summary>
        /// A quick shape test, not a parse: "{}" and "{x}" both return true, while " {}" returns
        /// false because leading whitespace is not trimmed before the StartsWith check.
        /// </summary>
        public static bool IsPossibleJsonObjectString(string testForJson)
        {
            return !string.IsNullOrWhiteSpace(testForJson) && testForJson.StartsWith("{") && testForJson.EndsWith("}");
        }
    }
}
