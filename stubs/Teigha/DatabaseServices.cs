// Stand-in for the Teigha .NET library, which reads the drawing from an ASCII DXF file.
using System;
using System.Collections;
using System.Collections.Generic;
using Teigha.Geometry;
using Teigha.Runtime;

namespace Teigha.DatabaseServices
{
    public enum FileOpenMode
    {
        OpenForReadAndAllShare
    }

    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    // The DXF group 92 bits of a hatch loop.
    [Flags]
    public enum HatchLoopTypes
    {
        Polyline = 2
    }

    public class Database : IDisposable
    {
        /// <summary>
        /// Both arguments are ignored, so no default tables or records are ever made; the library
        /// builds them when buildDefaultDrawing is true.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            Ltscale = 1;
            Lunits = 2;
        }

        public double Ltscale { get; internal set; }
        public int Lunits { get; internal set; }
        public ObjectId LayerTableId { get; internal set; }
        public ObjectId BlockTableId { get; internal set; }

        // Reads the drawing from the ASCII DXF file at fileName; throws when it is missing or not DXF.
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
        {
            // The open mode, the code-page flag and the password are ignored; the library uses the
            // password to open encrypted drawings.
            DxfReader.Read(this, fileName);
        }

        /// <summary>
        /// Empty here, whereas the library frees the native database.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public struct Handle
    {
        internal Handle(long value)
        {
            Value = value;
        }

        internal long Value { get; private set; }

        // Upper-case hex, as DXF group 5 writes it.
        public override string ToString()
        {
            return Value.ToString("X");
        }
    }

    public struct ObjectId
    {
        internal ObjectId(DBObject target)
        {
            Target = target;
        }

        internal DBObject Target { get; private set; }

        public bool IsNull
        {
            get { return Target == null; }
        }

        // A DXF file holds no erased objects.
        public bool IsErased
        {
            get { return false; }
        }

        public RXClass ObjectClass
        {
            get { return new RXClass(Target.DxfName); }
        }

        public DBObject GetObject(OpenMode mode)
        {
            // The mode is ignored, so ForRead and ForWrite give back the same object unchanged;
            // the library opens the object in the mode asked.
            return Target;
        }
    }

    public class DBObject : IDisposable
    {
        internal string DxfName;

        public Handle Handle { get; internal set; }
        public ObjectId ExtensionDictionary { get; internal set; }

        public void Dispose()
        {
        }
    }

    public class Entity : DBObject
    {
    }

    public abstract class SymbolTable : DBObject, IEnumerable
    {
        internal List<ObjectId> Ids = new List<ObjectId>();

        public IEnumerator GetEnumerator()
        {
            return Ids.GetEnumerator();
        }
    }

    public class LayerTable : SymbolTable
    {
    }

    public class BlockTable : SymbolTable
    {
    }

    public class LayerTableRecord : DBObject
    {
        public bool IsLocked { get; set; }
    }

    public class BlockTableRecord : DBObject, IEnumerable
    {
        internal List<ObjectId> Ids = new List<ObjectId>();
        internal Point3d Origin;

        public string Name { get; internal set; }

        public IEnumerator GetEnumerator()
        {
            return Ids.GetEnumerator();
        }
    }

    public class BlockReference : Entity
    {
        internal double ScaleX = 1, ScaleY = 1, ScaleZ = 1, Rotation;
        internal Point3d BasePoint;

        public string Name { get; internal set; }
        public Point3d Position { get; internal set; }

        // Translation to Position, times the rotation, times the scale, times the translation by
        // minus the block's base point.
        public Matrix3d BlockTransform
        {
            get
            {
                double c = Math.Cos(Rotation), s = Math.Sin(Rotation);
                double[] m = { c * ScaleX, -s * ScaleY, 0, 0, s * ScaleX, c * ScaleY, 0, 0, 0, 0, ScaleZ, 0 };
                m[3] = Position.X - m[0] * BasePoint.X - m[1] * BasePoint.Y;
                m[7] = Position.Y - m[4] * BasePoint.X - m[5] * BasePoint.Y;
                m[11] = Position.Z - ScaleZ * BasePoint.Z;
                return new Matrix3d(m);
            }
        }
    }

    public class Table : BlockReference
    {
    }

    public class Dimension : Entity
    {
        public ObjectId DimBlockId { get; internal set; }
        public Point3d DimBlockPosition { get; internal set; }
    }

    public class Hatch : Entity
    {
        internal List<HatchLoop> Loops = new List<HatchLoop>();

        public int NumberOfLoops
        {
            get { return Loops.Count; }
        }

        public HatchLoopTypes LoopTypeAt(int index)
        {
            return Loops[index].LoopType;
        }

        public HatchLoop GetLoopAt(int index)
        {
            return Loops[index];
        }
    }

    public class HatchLoop
    {
        internal HatchLoop(HatchLoopTypes loopType)
        {
            LoopType = loopType;
            Polyline = new List<BulgeVertex>();
            Curves = new Curve2dCollection();
        }

        public HatchLoopTypes LoopType { get; private set; }
        public List<BulgeVertex> Polyline { get; private set; }
        public Curve2dCollection Curves { get; private set; }
    }

    public class BulgeVertex
    {
        internal BulgeVertex(Point2d vertex, double bulge)
        {
            Vertex = vertex;
            Bulge = bulge;
        }

        public Point2d Vertex { get; private set; }
        public double Bulge { get; internal set; }
    }

    public class DBDictionary : DBObject
    {
        internal Dictionary<string, ObjectId> Entries = new Dictionary<string, ObjectId>();

        public bool Contains(string entryName)
        {
            return Entries.ContainsKey(entryName);
        }

        public ObjectId GetAt(string entryName)
        {
            return Entries[entryName];
        }
    }
}
