/*
 * COM-visible contract for a broker that is reached through an ObjectUri passed by reference on
 * every call. It repeats the meta-API members of IVirtualControl with identical signatures but
 * does not inherit that interface. It adds type and window lookups plus a set of Xray members.
 * Values cross the boundary as strings, and several members and both events carry the IpcAsync
 * marker.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("26E2A167-761A-4964-873D-5581DC0AFABC")]
    public interface IVirtualBroker
    {
        string GetTypeString(ref ObjectUri o);
        string GetWindowName(ref ObjectUri o);
        string GetAncestorTypeNames(ref ObjectUri o, string typeName);
        string GetControlModel(ref ObjectUri o, ulong handle, string topLevelContainerName);

        // Meta-API methods
        string GetMembersJson(ref ObjectUri o, bool properties, bool methods, bool events);
        string GetMembersJsonByType(ref ObjectUri o, string typeName, bool properties, bool methods, bool events);

        /// <summary>
        /// These members match IVirtualControl's members by name and signature, so one class can
        /// implement both interfaces with a single set of methods.
        /// </summary>
        string GetNativeType(ref ObjectUri o);
        string GetNativeVersion(ref ObjectUri o);
        string GetIndexValue(ref ObjectUri o, ulong handle, string indexerParamsJson);
        void SubscribeToEvent(ref ObjectUri o, ulong handle, string eventName);
        void UnsubscribeFromEvent(ref ObjectUri o, ulong handle, string eventName);
        string GetProperty(ref ObjectUri o, ulong handle, string propertyName);
        string GetStaticProperty(ref ObjectUri o, string typeName, string propertyName);
        string SetProperty(ref ObjectUri o, ulong handle, string propertyName, string valueJson);
        string SetStaticProperty(ref ObjectUri o, string typeName, string propertyName, string valueJson);
        string InvokeMethod(ref ObjectUri o, ulong handle, string methodName, string paramsJson);
        string InvokeStaticMethod(ref ObjectUri o, string typeName, string methodName, string paramsJson);
        string CreateRemoteInstance(ref ObjectUri o, string methodName, string paramsJson);
        void DereferenceObject(ref ObjectUri o, ulong handle);

        [IpcAsync]
        void XrayApplyChangeSet(ref ObjectUri o, string serializedChangeSet);
        /// <summary>
        /// Takes the window handle as an int, unlike the ulong handles that the meta-API members
        /// above use.
        /// </summary>
        int XrayGetFormTorrovioId(ref ObjectUri o, int hwnd);
        bool XrayIsClone(ref ObjectUri o);
        string XrayGetGuid(ref ObjectUri o);
        string XrayGetStatistics(ref ObjectUri o);
        string XrayGetMasterFileName(ref ObjectUri o);
        bool XrayGetEnabled(ref ObjectUri o);

        /// <summary>
        /// The save and timestamp members return void and carry IpcAsync, so no result comes back
        /// to the caller.
        /// </summary>
        [IpcAsync]
        void XraySaveDatabase(ref ObjectUri o);
        [IpcAsync]
        void XraySaveDatabaseWithChecksum(ref ObjectUri o, string adapterId, string checksum);
        [IpcAsync]
        void XraySetTimeLastMatched(ref ObjectUri o, string timeLastMatched);

        [IpcAsync]
        event XrayBrokerEventDelegate XrayEvent;

        [IpcAsync]
        event XrayFrameworkDetectedDelegate XrayFrameworkDetected;
    }
}
