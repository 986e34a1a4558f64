/*
 * Imports the dual COM interface exposed by the Office add-in. The control forwards actions
 * through it, EpmAddInInstanceManager probes it with COMObjectIsValid, and CheckAddinStatus polls
 * Initialized, all bound by fixed DispIds.
 */
using System;
using System.Runtime.InteropServices;

namespace FPMXLClient
{
    [ComImport, Guid("58A6D192-77C6-11DF-BB68-BB41DFD72085"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IEPMActiveX
    {
        [DispId(0x60020200)]
        string PushActionsByValue(string actionLinkSetXml, string locale, string ssoInfo);

        [DispId(0x60020201)]
        string PushActionsByRef(string actionLinkSetRef, string locale, string ssoInfo);

        [DispId(0x60020202)]
        string InitializeBOEContext(string encryptedXmlContext);
        /// <summary>
        /// A COMException from this call is what EpmAddInInstanceManager treats as a dead add-in
        /// object, removing it from its cache.
        /// </summary>
        [DispId(0x60020203)]
        bool COMObjectIsValid();

        [DispId(0x60020204)]
        bool Initialized { get; }

        [DispId(0x60020206)]
        bool WaitForInitialization(int timeout);
        [DispId(0x60020208)]
        string OpenReport(string interfaceName, string locale, string reportName, string subFolder, string module, 
                            string subModule, string members, string ssoInfo, string appset, string application);
    }
}
