/*
 * Declares the dual COM interface that callers use on the control. It also declares IObjectSafety
 * and the option flags through which the control reports its options to its container.
 */
using System;
using System.Runtime.InteropServices;

namespace EPMOfficeActiveX
{
    /// <summary>
    /// Dual means callers can bind through IDispatch by name or through the vtable. Each method
    /// takes the host name first.
    /// </summary>
    [ComVisible(true),
    InterfaceType(ComInterfaceType.InterfaceIsDual),
    Guid("AEE94F06-77CD-11DF-A27C-914ADFD72085")]
    public interface IEPMOfficeActiveXControl
    {
        string PushActionsByValue(string interfaceName, string actionLinkSetXml, string locale, string ssoInfo);
        string OpenReport(string interfaceName, string locale, string reportName, string subFolder, string module,
                             string subModule, string members, string ssoInfo, string appset, string application); 
        string PushActionsByRef(string interfaceName, string actionLinkSetRef, string locale, string ssoInfo);
        bool IsInterfaceInstalled(string interfaceName);
        string InitializeBOEContext(string interfaceName, string encryptedXmlContext);
    }

    [Serializable]
    [ComVisible(true)]
    public enum ObjectSafetyOptions
    {
        /// <summary>
        /// Bit flags that are combined with OR; IObjectSafetyImpl reports 0x1 | 0x2 = 3.
        /// </summary>
        INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001,
        INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002,
        INTERFACE_USES_DISPEX = 0x00000004,
        INTERFACE_USES_SECURITY_MANAGER = 0x00000008
    } ;

    /// <summary>
    /// Imports the standard COM IObjectSafety interface; PreserveSig makes each method hand back
    /// its status code instead of throwing.
    /// </summary>
    [ComImport,
    Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectSafety
    {
        [PreserveSig]
        long GetInterfaceSafetyOptions(ref Guid iid, out int pdwSupportedOptions, out int pdwEnabledOptions);

        [PreserveSig]
        long SetInterfaceSafetyOptions(ref Guid iid, int dwOptionSetMask, int dwEnabledOptions);
    }
}
