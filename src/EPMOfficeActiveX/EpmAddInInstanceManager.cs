using System;
using System.Collections.Generic;
using FPMXLClient;

namespace EPMOfficeActiveX
{
    /// <summary>
    /// The current approach is to use a singleton that holds a shared instance of the EPM add-in per Office Application type
    /// It is left up to the consuming code to determine thread safety. The current consuming scenario is never multithreaded
    /// anyway.
    /// </summary>
    internal class EpmAddInInstanceManager
    {
        /// <summary>
        /// Created lazily with double-checked locking on _singletonLock. The dictionary has no
        /// locking of its own.
        /// </summary>
        private static EpmAddInInstanceManager _instance = null;
        private Dictionary<OFFICE_DOCUMENT_TYPE, IEPMActiveX> _epmAddInObjects = new Dictionary<OFFICE_DOCUMENT_TYPE, IEPMActiveX>();

        private EpmAddInInstanceManager()
        {

        }

        internal static EpmAddInInstanceManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_singletonLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new EpmAddInInstanceManager();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns null when nothing is registered for docType, or when COMObjectIsValid throws
        /// COMException. In that case the entry is dropped, so later lookups stay null until
        /// RegisterAddin runs again. COMObjectIsValid's bool result is ignored; only the exception
        /// counts.
        /// </summary>
        internal IEPMActiveX GetEpmAddinInstance(OFFICE_DOCUMENT_TYPE docType)
        {
            IEPMActiveX epmAddIn;
            if (!_epmAddInObjects.TryGetValue(docType, out epmAddIn))
            {
                return null;
            }

            try
            {
                epmAddIn.COMObjectIsValid();
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                _epmAddInObjects.Remove(docType);
                return null;
            }

            return epmAddIn;
        }

        internal void RegisterAddin(IEPMActiveX addinObj, OFFICE_DOCUMENT_TYPE docType)
        {
            // Replaces any object registered earlier for the same type.
            _epmAddInObjects[docType] = addinObj;
        }

        static Object _singletonLock = new Object();
    }
}
