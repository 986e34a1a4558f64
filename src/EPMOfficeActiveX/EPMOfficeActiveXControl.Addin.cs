using System;
using System.Runtime.InteropServices;
using FPMXLClient;

namespace EPMOfficeActiveX
{
    public partial class EPMOfficeActiveXControl
    {
        // as long as CheckAddinStatus waits for the add-in: 20 x 300 ms
        const int ADDIN_INITIALIZATION_TIMEOUT = 6000;

        // Finds the EPM add-in of the Office application named by interfaceName, starting the application when no
        // add-in instance is held yet. Returns an empty string, or the CustomApplicationMessages XML of what went wrong
        // with activeXCtrl left null. hostApp is the application started here, for the caller to release.
        private string ProceedAction(string interfaceName, out IEPMActiveX activeXCtrl, out object hostApp)
        {
            activeXCtrl = null;
            hostApp = null;

            OFFICE_DOCUMENT_TYPE docType;
            string progId;
            if (InterfaceIsExcel(interfaceName))
            {
                docType = OFFICE_DOCUMENT_TYPE.EXCEL;
                progId = EXCEL_PROGID;
            }
            else if (InterfaceIsWord(interfaceName))
            {
                docType = OFFICE_DOCUMENT_TYPE.WORD;
                progId = WORD_PROGID;
            }
            else if (InterfaceIsPowerPoint(interfaceName))
            {
                docType = OFFICE_DOCUMENT_TYPE.POWERPOINT;
                progId = POWERPOINT_PROGID;
            }
            else
            {
                return GetCustomApplicationMessage("UNKNOWN_INTERFACE", "Unknown Office interface: " + interfaceName);
            }

            activeXCtrl = EpmAddInInstanceManager.Instance.GetEpmAddinInstance(docType);
            if (activeXCtrl != null)
            {
                return string.Empty;
            }

            object officeApp;
            try
            {
                officeApp = CreateOfficeInstance(progId);
            }
            catch (Exception e)
            {
                return GetCustomApplicationMessage("OFFICE_NOT_STARTED", "Cannot start " + progId + ": " + e.Message);
            }

            ActivateAddin(interfaceName, officeApp);
            Microsoft.Office.Core.COMAddIn addin = GetAddin(officeApp);
            IEPMActiveX addinObject = (addin != null && addin.Connect) ? addin.Object as IEPMActiveX : null;
            if (addinObject == null)
            {
                QuitOfficeApp(officeApp);
                return GetCustomApplicationMessage("ADDIN_NOT_LOADED",
                    "The EPM add-in for Microsoft Office has not been loaded by the office application. " +
                    "Make sure the EPM add-in is installed on your computer and is correctly registered");
            }

            addinObject.WaitForInitialization(ADDIN_INITIALIZATION_TIMEOUT);
            EpmAddInInstanceManager.Instance.RegisterAddin(addinObject, docType);
            activeXCtrl = addinObject;
            hostApp = officeApp;
            return string.Empty;
        }

        // The entry of the application's COMAddIns whose ProgId is _addInProgId, null when it is not there.
        private Microsoft.Office.Core.COMAddIn GetAddin(object officeApp)
        {
            Microsoft.Office.Core.COMAddIns addins = null;
            Microsoft.Office.Interop.Excel._Application excelApp = officeApp as Microsoft.Office.Interop.Excel._Application;
            Microsoft.Office.Interop.Word._Application wordApp = officeApp as Microsoft.Office.Interop.Word._Application;
            Microsoft.Office.Interop.PowerPoint._Application powerPointApp = officeApp as Microsoft.Office.Interop.PowerPoint._Application;
            if (excelApp != null)
            {
                addins = excelApp.COMAddIns;
            }
            else if (wordApp != null)
            {
                addins = wordApp.COMAddIns;
            }
            else if (powerPointApp != null)
            {
                addins = powerPointApp.COMAddIns;
            }

            if (addins == null)
            {
                return null;
            }

            object index = _addInProgId;
            try
            {
                return addins.Item(ref index);
            }
            catch (COMException)
            {
                // Office throws when no add-in has that ProgId
                return null;
            }
        }
    }
}
