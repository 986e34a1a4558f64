// Stand-in for the Office primary interop assemblies (Excel, Word, PowerPoint and the shared
// Office core types), which no package registry serves. It holds only the members that
// EPMOfficeActiveXControl calls. Office itself hands in the objects behind these interfaces
// through COM; nothing here implements them.
using System;

namespace Microsoft.Office.Core
{
    public interface COMAddIn
    {
        bool Connect { get; set; }
        object Object { get; }
    }

    public interface COMAddIns
    {
        // Index is a position or the add-in's ProgId; Office throws a COMException when nothing matches.
        COMAddIn Item(ref object Index);
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
        Microsoft.Office.Core.COMAddIns COMAddIns { get; }
        void Quit();
    }
}

namespace Microsoft.Office.Interop.Word
{
    public interface _Application
    {
        Microsoft.Office.Core.COMAddIns COMAddIns { get; }
        void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public interface _Application
    {
        Microsoft.Office.Core.COMAddIns COMAddIns { get; }
        void Quit();
    }
}
