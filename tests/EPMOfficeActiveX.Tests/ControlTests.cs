/*
 * Tests for the control's scripted methods, run against a fake add-in registered in the
 * process-wide EpmAddInInstanceManager so that no Office application is started. A successful call
 * returns an empty string and leaves one recorded call on the add-in. The recorded text shows that
 * a locale such as fr_CA reaches the add-in as fr-CA. Failures come back either as
 * CustomApplicationMessages XML or, for InitializeBOEContext, as an Exception whose message is
 * that XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using EPMOfficeActiveX;
using FPMXLClient;
using FPMXLClient.BPCProxy.Common;
using Xunit;

namespace EPMOfficeActiveX.Tests
{
    // The add-in as Office hands it over: records each call, and throws the queued exceptions first.
    class RecordingAddin : IEPMActiveX
    {
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// Each call to Record takes one queued exception, so queuing two makes the first two calls
        /// fail and the third succeed.
        /// </summary>
        public readonly Queue<Exception> Failures = new Queue<Exception>();
        /// <summary>
        /// When false, COMObjectIsValid throws the way a disconnected COM object does, which the
        /// control must handle by dropping the add-in.
        /// </summary>
        public bool Valid = true;

        string Record(string call)
        {
            Calls.Add(call);
            if (Failures.Count > 0) throw Failures.Dequeue();
            return "done";
        }

        public string PushActionsByValue(string actionLinkSetXml, string locale, string ssoInfo) { return Record("ByValue " + actionLinkSetXml + " " + locale + " " + ssoInfo); }
        public string PushActionsByRef(string actionLinkSetRef, string locale, string ssoInfo) { return Record("ByRef " + actionLinkSetRef + " " + locale + " " + ssoInfo); }
        public string InitializeBOEContext(string encryptedXmlContext) { return Record("Context " + encryptedXmlContext); }
        public bool COMObjectIsValid()
        {
            if (!Valid) throw new COMException("disconnected");
            return true;
        }
        public bool Initialized { get { return true; } }
        public bool WaitForInitialization(int timeout) { return true; }
        public string OpenReport(string interfaceName, string locale, string reportName, string subFolder, string module,
                                 string subModule, string members, string ssoInfo, string appset, string application)
        {
            return Record(string.Join(" ", "Report", interfaceName, locale, reportName, subFolder, module, subModule, members, ssoInfo, appset, application));
        }
    }

    // EpmAddInInstanceManager is one per process: its tests stay in this class, which xunit runs one test at a time.
    public class ControlTests
    {
        /// <summary>
        /// xunit builds a new test class instance for each test, so every test gets its own control
        /// while still sharing the one instance manager.
        /// </summary>
        readonly EPMOfficeActiveXControl control = new EPMOfficeActiveXControl();

        static RecordingAddin Hand(OFFICE_DOCUMENT_TYPE docType, bool valid = true)
        {
            RecordingAddin addin = new RecordingAddin { Valid = valid };
            // Each test relies on the add-in registered here for a document type being the one the
            // control then uses.
            EpmAddInInstanceManager.Instance.RegisterAddin(addin, docType);
            return addin;
        }

        static CustomApplicationMessage ReadMessage(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(CustomApplicationMessages));
            // Assert.Single both checks that the XML holds exactly one message and returns it, so
            // a reply with several messages fails the test.
            return Assert.Single(((CustomApplicationMessages)serializer.Deserialize(new StringReader(xml))).CustomApplicationMessage);
        }

        [Fact]
        public void PushActionsByValueReachesAddin()
        {
            RecordingAddin addin = Hand(OFFICE_DOCUMENT_TYPE.EXCEL);
            Assert.Equal("", control.PushActionsByValue("Excel", "<actions/>", "fr_CA", "sso"));
            Assert.Equal(new[] { "ByValue <actions/> fr-CA sso" }, addin.Calls);
        }

        [Fact]
        public void PushActionsByRefReachesAddin()
        {
            RecordingAddin addin = Hand(OFFICE_DOCUMENT_TYPE.WORD);
            // The interface name is matched without regard to case here, since "word" selects the
            // Word add-in.
            Assert.Equal("", control.PushActionsByRef("word", "set1", "fr_CA", "sso"));
            Assert.Equal(new[] { "ByRef set1 fr-CA sso" }, addin.Calls);
        }

        [Fact]
        public void OpenReportReachesAddin()
        {
            RecordingAddin addin = Hand(OFFICE_DOCUMENT_TYPE.POWERPOINT);
            Assert.Equal("", control.OpenReport("PowerPoint", "fr_CA", "report", "sub", "mod", "submod", "members", "sso", "appset", "app"));
            Assert.Equal(new[] { "Report PowerPoint fr-CA report sub mod submod members sso appset app" }, addin.Calls);
        }

        [Fact]
        public void InitializeBOEContextReachesAddin()
        {
            RecordingAddin addin = Hand(OFFICE_DOCUMENT_TYPE.EXCEL);
            Assert.Equal("", control.InitializeBOEContext("Excel", "context"));
            Assert.Equal(new[] { "Context context" }, addin.Calls);
        }

        [Theory]
        [InlineData(unchecked((int)0x8001010A))]
        [InlineData(unchecked((int)0x800AC472))]
        public void BusyAddinIsRetried(int busy)
        {
            RecordingAddin addin = Hand(OFFICE_DOCUMENT_TYPE.EXCEL);
            addin.Failures.Enqueue(new COMException("busy", busy));
            addin.Failures.Enqueue(new COMException("busy", busy));
            // Both codes in the theory are retried: the two queued failures and the final success
            // make three calls in all, and the caller still sees an empty string.
            Assert.Equal("", control.PushActionsByRef("Excel", "set1", "en", "sso"));
            Assert.Equal(3, addin.Calls.Count);
        }

        [Fact]
        public void OtherComErrorComesOut()
        {
            RecordingAddin addin = Hand(OFFICE_DOCUMENT_TYPE.EXCEL);
            addin.Failures.Enqueue(new COMException("failed", unchecked((int)0x80004005)));
            // A COM error outside the retried codes reaches the caller unchanged, with its error
            // code kept, and is tried only once.
            Assert.Equal(unchecked((int)0x80004005), Assert.Throws<COMException>(() => control.OpenReport("Excel", "en", "r", "", "", "", "", "", "", "")).ErrorCode);
            Assert.Single(addin.Calls);
        }

        [Fact]
        public void InvalidAddinIsDroppedAndOfficeCannotStart()
        {
            // Mono has no COM activation, so once the dropped add-in is gone the Office application cannot be started.
            RecordingAddin addin = Hand(OFFICE_DOCUMENT_TYPE.WORD, valid: false);
            Assert.Equal("OFFICE_NOT_STARTED", ReadMessage(control.PushActionsByValue("Word", "<actions/>", "en", "sso")).code);
            // The add-in is never called, and it is no longer registered, so the control went on
            // to start Word and failed.
            Assert.Empty(addin.Calls);
            Assert.Null(EpmAddInInstanceManager.Instance.GetEpmAddinInstance(OFFICE_DOCUMENT_TYPE.WORD));

            // With the add-in already dropped, this call also tries to start Word, and
            // InitializeBOEContext reports that failure by throwing instead of returning the XML.
            Exception e = Assert.Throws<Exception>(() => control.InitializeBOEContext("Word", "context"));
            Assert.Equal("OFFICE_NOT_STARTED", ReadMessage(e.Message).code);
        }

        [Fact]
        public void UnknownInterfaceGivesMessage()
        {
            Assert.Equal("UNKNOWN_INTERFACE", ReadMessage(control.PushActionsByRef("Visio", "set1", "en", "sso")).code);
            // A null interface name counts as unknown and does not raise a null-reference error.
            Exception e = Assert.Throws<Exception>(() => control.InitializeBOEContext(null, "context"));
            Assert.Equal("UNKNOWN_INTERFACE", ReadMessage(e.Message).code);
        }

        [Fact]
        public void SafeForUntrustedCallerAndData()
        {
            Guid iid = typeof(IEPMOfficeActiveXControl).GUID;
            int supported, enabled;
            // Both the supported and the enabled options must be exactly the two untrusted-caller
            // and untrusted-data flags, and the call must return 0.
            Assert.Equal(0, control.GetInterfaceSafetyOptions(ref iid, out supported, out enabled));
            int expected = (int)(ObjectSafetyOptions.INTERFACESAFE_FOR_UNTRUSTED_CALLER | ObjectSafetyOptions.INTERFACESAFE_FOR_UNTRUSTED_DATA);
            Assert.Equal(expected, supported);
            Assert.Equal(expected, enabled);
        }
    }
}
