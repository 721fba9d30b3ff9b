// Stand-in for the Teigha .NET library, which reads the drawing from an ASCII DXF file.
using System;

namespace Teigha.Runtime
{
    // The real one starts the library's runtime; here there is nothing to start.
    public class Services : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class RXClass
    {
        internal RXClass(string dxfName)
        {
            DxfName = dxfName;
        }

        // The object's DXF type, e.g. INSERT, DIMENSION, HATCH, ACAD_TABLE.
        public string DxfName { get; private set; }
    }
}
