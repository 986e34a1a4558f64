/*
 * Exposes a COM control that forwards requests from its caller to an Office add-in running inside
 * Excel, Word or PowerPoint. Each action method first takes the class-wide static lock and shows
 * the wait cursor. It then obtains the add-in control and the host application through
 * ProceedAction and calls the add-in. The three push and open methods retry that call every 500 ms
 * while the host returns one of two busy COM errors. Afterwards the method restores the cursor and
 * releases the host application's COM reference. IsInterfaceInstalled answers from the registry
 * alone, while ActivateAddin and CheckAddinStatus connect a disconnected add-in and poll until it
 * reports it is ready.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms; 
using FPMXLClient;
using FPMXLClient.BPCProxy.Common;

namespace EPMOfficeActiveX
{
    /// <summary>
    /// Host names that interfaceName is compared against, case-insensitively, by name; "excel",
    /// "Excel" and "EXCEL" all match EXCEL.
    /// </summary>
    internal enum OFFICE_DOCUMENT_TYPE
    {
        UNKNOWN,
        EXCEL,
        WORD,
        POWERPOINT
    };

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("641306cd-c835-49d0-a8fe-ab849235a987")]
    [ProgId("EPMOfficeActiveX.EPMOfficeActiveXControl")]
    public partial class EPMOfficeActiveXControl : IObjectSafetyImpl, IEPMOfficeActiveXControl
    {

        // add a lock object to protect access to the EPM addins
        static object _lock = new object();
        /// <summary>
        /// Subkey name under each host's Addins key, used by both IsInterfaceInstalled and
        /// ActivateAddin; with "Excel" the path becomes
        /// Software\Microsoft\Office\Excel\Addins\FPMXLClient.Connect.
        /// </summary>
        static string _addInProgId = "FPMXLClient.Connect";
        /// <summary>
        /// ProgIDs looked up under HKEY_CLASSES_ROOT to decide whether the host application is
        /// registered on the machine.
        /// </summary>
        const string EXCEL_PROGID = "Excel.Application";
        const string WORD_PROGID = "Word.Application";
        const string POWERPOINT_PROGID = "PowerPoint.Application";
        /// <summary>
        /// Null gives false; any casing of the enum member's name gives true.
        /// </summary>
        private bool InterfaceIsExcel(string interfaceName)
        {
            return (interfaceName != null) && interfaceName.Equals(OFFICE_DOCUMENT_TYPE.EXCEL.ToString(), StringComparison.InvariantCultureIgnoreCase);
        }

        private bool InterfaceIsWord(string interfaceName)
        {
            return (interfaceName != null) && interfaceName.Equals(OFFICE_DOCUMENT_TYPE.WORD.ToString(), StringComparison.InvariantCultureIgnoreCase);
        }

        private bool InterfaceIsPowerPoint(string interfaceName)
        {
            return (interfaceName != null) && interfaceName.Equals(OFFICE_DOCUMENT_TYPE.POWERPOINT.ToString(), StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Casts the object to each host's interop type in turn and quits the first that matches;
        /// an object of any other type, or null, is left alone.
        /// </summary>
        private void QuitOfficeApp(object officeApp)
        {
            Microsoft.Office.Interop.Excel._Application excelApp = officeApp as Microsoft.Office.Interop.Excel._Application;
            if (excelApp != null)
            {
                excelApp.Quit();
            }
            else
            {
                Microsoft.Office.Interop.Word._Application wordApp = officeApp as Microsoft.Office.Interop.Word._Application;
                if (wordApp != null)
                {
                    // Word's Quit takes three optional by-ref arguments, so Type.Missing is passed
                    // for each one to let Word apply its defaults.
                    object dummy = System.Type.Missing;
                    wordApp.Quit(ref dummy, ref dummy, ref dummy);
                }
                else
                {
                    Microsoft.Office.Interop.PowerPoint._Application powerPointApp = officeApp as Microsoft.Office.Interop.PowerPoint._Application;
                    if (powerPointApp != null)
                    {
                        powerPointApp.Quit();
                    }
                }
            }

        }

        /// <summary>
        /// Runs an action-link set given as XML in the host's add-in and returns an empty string on
        /// success. It returns ProceedAction's message when that message is non-empty and no add-in
        /// control was obtained.
        /// </summary>
        public string PushActionsByValue(string interfaceName, string actionLinkSetXml, string locale, string ssoInfo)
        {
            // The lock is static, so calls from every instance of this control run one at a time
            // against the host add-ins.
            lock (_lock)
            {
                //Store val of the current cursor - should normally be the arrow
                Cursor oldCursor = Cursor.Current;
                //Change this cursor to an hourglass
                Cursor.Current = Cursors.WaitCursor;
 
                // Declared outside the try block so that the finally block can release whatever
                // host reference ProceedAction handed back, even when the add-in call throws.
                object hostApp = null;
                try
                {
                    FPMXLClient.IEPMActiveX activeXCtrl;
                    // ProceedAction uses interfaceName to fill in the add-in control and the host
                    // application, and it returns a message string.
                    string ensureVBEMsg = ProceedAction(interfaceName, out activeXCtrl, out hostApp);
                    if (!String.IsNullOrEmpty(ensureVBEMsg) && activeXCtrl == null)
                    {
                        return ensureVBEMsg;
                    }

                    bool retry;
                    // Repeats the add-in call until it succeeds or fails with a COM error other
                    // than the two busy codes. The loop continues for as long as the host keeps
                    // returning one of those codes, holding the lock the whole time.
                    do
                    {
                        try
                        {
                            // The locale is converted on every attempt, so "fr_ca" reaches the
                            // add-in as "fr-ca".
                            activeXCtrl.PushActionsByValue(actionLinkSetXml, ConvertLocaleName(locale), ssoInfo);
                            retry = false;
                        }
                        catch (COMException e)
                        {
                            // 0x800AC472, this can happen if a macro in the Office application is running
                            // 0x8001010A (-2147417846): The application is busy, the call should be retried later.
                            if (e.ErrorCode == -2146777998 || e.ErrorCode == -2147417846)
                            {
                                System.Threading.Thread.Sleep(500);
                                retry = true;
                            }
                            else
                            {
                                // Any other COM error leaves the loop and reaches the caller after
                                // the finally block has restored the cursor and released the host.
                                throw;
                            }
                        }
                    } while (retry);

                    return string.Empty;
                }
                finally
                {
                    //Restore the cursor
                    Cursor.Current = oldCursor;

                    if (hostApp != null)
                    {
                        // Drops this runtime's reference to the host's COM object; GC.Collect then
                        // runs a full collection straight away.
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(hostApp);
                        hostApp = null;
                        GC.Collect();
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same lock, cursor, retry and release sequence as PushActionsByValue, but
        /// opens a report. interfaceName both selects the host and is passed on to the add-in.
        /// </summary>
        public string OpenReport(string interfaceName, string locale, string reportName, string subFolder, string module,
                             string subModule, string members, string ssoInfo, string appset, string application)
        {
            lock (_lock)
            {
                //Store val of the current cursor - should normally be the arrow
                Cursor oldCursor = Cursor.Current;
                //Change this cursor to an hourglass
                Cursor.Current = Cursors.WaitCursor;
 
                object hostApp = null;
                try
                {
                    FPMXLClient.IEPMActiveX activeXCtrl;
                    string ensureVBEMsg = ProceedAction(interfaceName, out activeXCtrl, out hostApp);
                    if (!String.IsNullOrEmpty(ensureVBEMsg) && activeXCtrl == null)
                    {
                        return ensureVBEMsg;
                    }

                    bool retry;
                    do
                    {
                        try
                        {
                            activeXCtrl.OpenReport(interfaceName, ConvertLocaleName(locale), reportName,
                                               subFolder, module, subModule, members, ssoInfo, appset, application);
                            retry = false;
                        }
                        catch (COMException e)
                        {
                            // 0x800AC472, this can happen if a macro in the Office application is running
                            // 0x8001010A (-2147417846): The application is busy, the call should be retried later.
                            if (e.ErrorCode == -2146777998 || e.ErrorCode == -2147417846)
                            {
                                System.Threading.Thread.Sleep(500);
                                retry = true;
                            }
                            else
                            {
                                throw;
                            }
                        }
                    } while (retry);

                    return string.Empty;
                }
                finally
                {
                    //Restore the cursor
                    Cursor.Current = oldCursor;

                    if (hostApp != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(hostApp);
                        hostApp = null;
                        GC.Collect();
                    }
                }
            }
        }

        /// <summary>
        /// Like PushActionsByValue, but passes a reference to an action-link set instead of its
        /// XML. Here the finally block releases the host without forcing a collection.
        /// </summary>
        public string PushActionsByRef(string interfaceName, string actionLinkSetRef, string locale, string ssoInfo)
        {
            lock (_lock)
            {
                //Store val of the current cursor - should normally be the arrow
                Cursor oldCursor = Cursor.Current;
                //Change this cursor to an hourglass
                Cursor.Current = Cursors.WaitCursor;
 
                object hostApp = null;
                try
                {
                    FPMXLClient.IEPMActiveX activeXCtrl;
                    string ensureVBEMsg = ProceedAction(interfaceName, out activeXCtrl, out hostApp);
                    if (!String.IsNullOrEmpty(ensureVBEMsg) && activeXCtrl == null)
                    {
                        return ensureVBEMsg;
                    }

                    bool retry;
                    do
                    {
                        try
                        {
                            activeXCtrl.PushActionsByRef(actionLinkSetRef, ConvertLocaleName(locale), ssoInfo);
                            retry = false;
                        }
                        catch (COMException e)
                        {
                            // 0x800AC472, this can happen if a macro in the Office application is running
                            // 0x8001010A (-2147417846): The application is busy, the call should be retried later.
                            if (e.ErrorCode == -2146777998 || e.ErrorCode == -2147417846)
                            {
                                System.Threading.Thread.Sleep(500);
                                retry = true;
                            }
                            else
                            {
                                throw;
                            }
                        }
                    } while (retry);

                    return string.Empty;
                }
                finally
                {
                    //Restore the cursor
                    Cursor.Current = oldCursor;

                    if (hostApp != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(hostApp);
                        hostApp = null;
                    }
                }
            }
        }

        /// <summary>
        /// Never starts the host or loads the add-in. It returns true only when the host's ProgID
        /// key exists under HKCR and the add-in's LoadBehavior value is 3 or 0.
        /// </summary>
        public bool IsInterfaceInstalled(string interfaceName)
        {
            bool addInConfigured = false;
            RegistryKey classesRoot = Registry.ClassesRoot;
            RegistryKey officeKey = null;

            // A null or unrecognised interfaceName leaves officeKey null, so the method falls
            // through and returns false.
            if (InterfaceIsWord(interfaceName))
            {
                officeKey = classesRoot.OpenSubKey(WORD_PROGID);
            }
            else if (InterfaceIsExcel(interfaceName))
            {
                officeKey = classesRoot.OpenSubKey(EXCEL_PROGID);
            }
            else if (InterfaceIsPowerPoint(interfaceName))
            {
                officeKey = classesRoot.OpenSubKey(POWERPOINT_PROGID);
            }

            if (officeKey != null)   // Office is installed
            {
                // The per-user key is tried first, then the machine-wide one; for example, "Word"
                // gives Software\Microsoft\Office\Word\Addins\FPMXLClient.Connect.
                string key = @"Software\Microsoft\Office\" + interfaceName + @"\Addins\" + _addInProgId;
                RegistryKey addInRegistryKey = Registry.CurrentUser.OpenSubKey(key);
                if (addInRegistryKey == null)
                {
                    // add-in might be machine wide
                    addInRegistryKey = Registry.LocalMachine.OpenSubKey(key);
                }
                if (addInRegistryKey != null)
                {
                    object loadBehaviorObject = addInRegistryKey.GetValue("LoadBehavior");
                    if (loadBehaviorObject != null)
                    {
                        // Convert.ToInt32 accepts the registry DWORD as well as a numeric string
                        // value.
                        int loadBehavior = Convert.ToInt32(loadBehaviorObject);
                        // do not activate the add-in upon IsInterfaceInstalled 
                        const int LOAD_AT_START = 3;
                        const int ON_DEMAND = 0;

                        // Any other LoadBehavior value, or a missing value, leaves the result
                        // false.
                        if (loadBehavior == LOAD_AT_START || loadBehavior == ON_DEMAND)
                        {
                            addInConfigured = true;
                        }
                    }
                    addInRegistryKey.Close();
                }

                officeKey.Close();

            }

            return addInConfigured;
        }

        /// <summary>
        /// Unlike the other actions, this one reports problems by throwing. A non-empty
        /// ProceedAction message, or a missing add-in control, raises an Exception, and there is no
        /// busy retry loop.
        /// </summary>
        public string InitializeBOEContext(string interfaceName, string encryptedXmlContext)
        {
            lock (_lock)
            {
                //Store val of the current cursor - should normally be the arrow
                Cursor oldCursor = Cursor.Current;
                //Change this cursor to an hourglass
                Cursor.Current = Cursors.WaitCursor;

                object officeApp = null;
                try
                {
                    FPMXLClient.IEPMActiveX activeXCtrl;
                    string ensureVBEMsg = ProceedAction(interfaceName, out activeXCtrl, out officeApp);
                    if (!String.IsNullOrEmpty(ensureVBEMsg))
                    {
                        throw new Exception(ensureVBEMsg);
                    }
                    else if (activeXCtrl == null)
                    {
                        throw new Exception("The EPM add-in for Microsoft Office has not been loaded by the office application.\n" +
                                            "\r" +
                                            "Make sure the EPM add-in is installed on your computer and is correctly registered");
                    }

                    activeXCtrl.InitializeBOEContext(encryptedXmlContext);
                    return string.Empty;
                }
                catch (Exception)
                {
                    // Rethrows unchanged so the caller sees the original exception; the finally
                    // block still restores the cursor and releases the host.
                    throw;
                }
                finally
                {
                    //Restore the cursor
                    Cursor.Current = oldCursor;

                    if (officeApp != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(officeApp);
                        officeApp = null;
                        GC.Collect();
                    }
                }

            }
        }

        // In .NET, property files must have underscore for the locale name (e.g Resources.fr_ca.resx)
        // This function returns a real locale name that must have a hyphen (e.g fr-CA)
        private string ConvertLocaleName(string inputLocale)
        {
            return inputLocale.Replace('_', '-');
        }

        /// <summary>
        /// Reads the add-in's LoadBehavior, checking the per-user key first and then the
        /// machine-wide one. Only when the value is 0 does it fetch the add-in from the host and
        /// connect it through CheckAddinStatus; any other value leaves the add-in untouched.
        /// </summary>
        private void ActivateAddin(string interfaceName, object officeApp)
        {
            string key = @"Software\Microsoft\Office\" + interfaceName + @"\Addins\" + _addInProgId;
            RegistryKey addInRegistryKey = Registry.CurrentUser.OpenSubKey(key);
            if (addInRegistryKey == null)
            {
                // add-in might be machine wide
                addInRegistryKey = Registry.LocalMachine.OpenSubKey(key);
            }
            if (addInRegistryKey != null)
            {
                try
                {
                    object loadBehaviorObject = addInRegistryKey.GetValue("LoadBehavior");
                    if (loadBehaviorObject != null)
                    {

                        int loadBehavior = Convert.ToInt32(loadBehaviorObject);
                        const int DISCONNECTED = 0;
                        if (loadBehavior == DISCONNECTED)
                        {
                            Microsoft.Office.Core.COMAddIn addin = GetAddin(officeApp);
                            CheckAddinStatus(addin);
                        }
                    }
                }
                finally
                {
                    // Closing the key in the finally block releases it even if GetAddin or
                    // CheckAddinStatus throws.
                    addInRegistryKey.Close();
                }
            }
        }

        /// <summary>
        /// Returns true if the add-in was already connected, or if connecting it succeeds; a null
        /// add-in gives false.
        /// </summary>
        private static bool CheckAddinStatus(Microsoft.Office.Core.COMAddIn addIn)
        {
            bool bSuccess = false;
            if (addIn != null)
            {
                if (!addIn.Connect)
                {
                    try
                    {
                        // After Connect is set, the method waits up to 20 × 300 ms = 6 s for
                        // addIn.Object to appear. It then waits up to another 6 s for the control
                        // to report Initialized.
                        addIn.Connect = true;
                        // may be longer than 2 secs (depend on the CTP download) 
                        for (int i = 0; i < 20; i++)
                        {
                            System.Threading.Thread.Sleep(300);
                            if (addIn.Object != null) break;
                        }
                        // If Object is still null after the wait, the cast yields null and reading
                        // Initialized throws; the catch block turns any exception into false.
                        FPMXLClient.IEPMActiveX activeX = (FPMXLClient.IEPMActiveX)addIn.Object;
                        for (int i = 0; i < 20; i++)
                        {
                            if (activeX.Initialized)
                                break;
                            System.Threading.Thread.Sleep(300);
                        }
                        // The result is whatever Connect reads after both waits, even if
                        // Initialized never became true.
                        bSuccess = addIn.Connect;
                    }
                    catch { bSuccess = false; }
                }
                else
                    bSuccess = true;
            }
            return bSuccess;
        }

        /// <summary>
        /// Wraps one code and description pair in a CustomApplicationMessages object and serializes
        /// it to an XML string; log_id, severity and variables stay null.
        /// </summary>
        private string GetCustomApplicationMessage(string code, string desc)
        {
            string strStream = "";


            CustomApplicationMessages messages = new CustomApplicationMessages();
            messages.CustomApplicationMessage = new CustomApplicationMessage[]{
            new CustomApplicationMessage(){code = code, description = desc}};

            XmlSerializer serializer =
                new XmlSerializer(typeof(CustomApplicationMessages));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, messages);
                strStream = writer.ToString();
                writer.Close();
            }

            return strStream;

        }

        /// <summary>
        /// Starts a new COM server for progId; GetTypeFromProgID returns null for an unregistered
        /// ProgID, and CreateInstance then throws.
        /// </summary>
        private static object CreateOfficeInstance(string progId)
        {
            Type officeType = System.Type.GetTypeFromProgID(progId);
            object officeApp = Activator.CreateInstance(officeType);
            return officeApp;
        }
    }
}
