// Stand-in for the Teigha .NET library, which reads the drawing from an ASCII DXF file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Teigha.DatabaseServices.Filters;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    // One DXF entity or object: its type (group 0) and its tags, less its 102 {...} brackets.
    internal class DxfRecord
    {
        internal string Type;
        internal string XDictionary;
        internal List<int> Codes = new List<int>();
        internal List<string> Values = new List<string>();

        // The index of the first tag with this code in [from, to), or -1.
        internal int Find(int code, int from, int to)
        {
            for (int i = from; i < to; i++)
            {
                if (Codes[i] == code)
                {
                    return i;
                }
            }
            return -1;
        }

        internal string Text(int code)
        {
            int i = Find(code, 0, Codes.Count);
            return i < 0 ? null : Values[i];
        }

        internal double Num(int index)
        {
            return double.Parse(Values[index], CultureInfo.InvariantCulture);
        }

        internal double Num(int code, double missing, int from, int to)
        {
            int i = Find(code, from, to);
            return i < 0 ? missing : Num(i);
        }

        internal double Num(int code, double missing)
        {
            return Num(code, missing, 0, Codes.Count);
        }

        // The point whose X is the tag at index and whose Y is the tag after it.
        internal Point2d At(int index)
        {
            return new Point2d(Num(index), Num(index + 1));
        }

        internal Point3d Point(int code)
        {
            return new Point3d(Num(code, 0), Num(code + 10, 0), Num(code + 20, 0));
        }
    }

    internal class DxfReader
    {
        private LayerTable Layers = new LayerTable();
        private BlockTable Blocks = new BlockTable();
        private Dictionary<string, BlockTableRecord> BlockNames = new Dictionary<string, BlockTableRecord>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, DBObject> Handles = new Dictionary<string, DBObject>(StringComparer.OrdinalIgnoreCase);

        internal static void Read(Database db, string path)
        {
            new DxfReader().Load(db, Split(File.ReadAllLines(path), path));
        }

        private static List<DxfRecord> Split(string[] lines, string path)
        {
            List<DxfRecord> records = new List<DxfRecord>();
            DxfRecord rec = null;
            string group = null;
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                int code;
                if (!int.TryParse(lines[i].Trim(), out code))
                {
                    throw new InvalidDataException(path + " is not an ASCII DXF file");
                }
                string value = lines[i + 1].Trim();
                if (code == 0)
                {
                    rec = new DxfRecord();
                    rec.Type = value;
                    records.Add(rec);
                    group = null;
                }
                else if (code == 102)
                {
                    // Any bracket other than {ACAD_XDICTIONARY, such as {ACAD_REACTORS, is read
                    // past and dropped, whereas the library keeps an object's persistent reactors.
                    group = value.StartsWith("{") ? value : null;
                }
                else if (group == "{ACAD_XDICTIONARY" && code == 360)
                {
                    rec.XDictionary = value;
                }
                else if (group == null && rec != null)
                {
                    rec.Codes.Add(code);
                    rec.Values.Add(value);
                }
            }
            if (records.Count == 0 || records[0].Type != "SECTION")
            {
                throw new InvalidDataException(path + " is not an ASCII DXF file");
            }
            return records;
        }

        private void Load(Database db, List<DxfRecord> records)
        {
            // The objects are made first; their handles and block names are followed once all exist.
            List<DBObject> objects = new List<DBObject>();
            List<DxfRecord> sources = new List<DxfRecord>();
            string section = "";
            BlockTableRecord block = null;
            foreach (DxfRecord rec in records)
            {
                DBObject obj = null;
                if (rec.Type == "SECTION" || rec.Type == "ENDSEC")
                {
                    section = rec.Type == "SECTION" ? rec.Text(2) : "";
                    block = null;
                    if (section == "HEADER")
                    {
                        ReadHeader(db, rec);
                    }
                }
                else if (section == "TABLES" && rec.Type == "LAYER")
                {
                    LayerTableRecord layer = new LayerTableRecord();
                    layer.IsLocked = ((int)rec.Num(70, 0) & 4) != 0;
                    Layers.Ids.Add(new ObjectId(layer));
                    obj = layer;
                }
                else if (section == "BLOCKS" && (rec.Type == "BLOCK" || rec.Type == "ENDBLK"))
                {
                    block = rec.Type == "BLOCK" ? GetBlock(rec.Text(2)) : null;
                    if (block != null)
                    {
                        block.Origin = rec.Point(10);
                    }
                }
                else if (section == "BLOCKS" && block != null || section == "ENTITIES")
                {
                    obj = ReadEntity(rec);
                    BlockTableRecord owner = block ?? GetBlock(rec.Num(67, 0) == 1 ? "*Paper_Space" : "*Model_Space");
                    owner.Ids.Add(new ObjectId(obj));
                }
                else if (section == "OBJECTS")
                {
                    // Objects other than dictionaries and spatial filters become a bare DBObject
                    // that holds only its type, handle and extension dictionary, whereas the
                    // library gives each type its own class, such as Xrecord or Layout.
                    obj = rec.Type == "DICTIONARY" ? new DBDictionary() : rec.Type == "SPATIAL_FILTER" ? ReadFilter(rec) : new DBObject();
                }

                if (obj != null)
                {
                    obj.DxfName = rec.Type;
                    string handle = rec.Text(5);
                    if (handle != null)
                    {
                        obj.Handle = new Handle(Convert.ToInt64(handle, 16));
                        Handles[handle] = obj;
                    }
                    objects.Add(obj);
                    sources.Add(rec);
                }
            }

            for (int k = 0; k < objects.Count; k++)
            {
                DxfRecord rec = sources[k];
                BlockTableRecord named = FindBlock(rec.Text(2));
                objects[k].ExtensionDictionary = Lookup(rec.XDictionary);
                if (objects[k] is Dimension)
                {
                    ((Dimension)objects[k]).DimBlockId = new ObjectId(named);
                }
                if (objects[k] is BlockReference && named != null)
                {
                    ((BlockReference)objects[k]).BasePoint = named.Origin;
                }
                if (objects[k] is DBDictionary)
                {
                    // Each entry is its name (3) followed by the handle of its object (350 or 360).
                    string name = null;
                    for (int i = 0; i < rec.Codes.Count; i++)
                    {
                        if (rec.Codes[i] == 3)
                        {
                            name = rec.Values[i];
                        }
                        else if ((rec.Codes[i] == 350 || rec.Codes[i] == 360) && name != null)
                        {
                            ((DBDictionary)objects[k]).Entries[name] = Lookup(rec.Values[i]);
                            name = null;
                        }
                    }
                }
            }

            db.LayerTableId = new ObjectId(Layers);
            db.BlockTableId = new ObjectId(Blocks);
        }

        private static void ReadHeader(Database db, DxfRecord rec)
        {
            // Each variable is a 9 tag with its name, followed by its value.
            for (int i = 0; i + 1 < rec.Codes.Count; i++)
            {
                // Only $LTSCALE and $LUNITS are taken, and every other header variable is skipped,
                // whereas the library reads them all into the Database.
                if (rec.Codes[i] == 9 && rec.Values[i] == "$LTSCALE")
                {
                    db.Ltscale = rec.Num(i + 1);
                }
                else if (rec.Codes[i] == 9 && rec.Values[i] == "$LUNITS")
                {
                    db.Lunits = (int)rec.Num(i + 1);
                }
            }
        }

        private BlockTableRecord GetBlock(string name)
        {
            BlockTableRecord block = FindBlock(name);
            if (block == null)
            {
                block = new BlockTableRecord();
                block.Name = name;
                block.DxfName = "BLOCK_RECORD";
                BlockNames[name] = block;
                Blocks.Ids.Add(new ObjectId(block));
            }
            return block;
        }

        private BlockTableRecord FindBlock(string name)
        {
            BlockTableRecord block = null;
            if (name != null)
            {
                BlockNames.TryGetValue(name, out block);
            }
            return block;
        }

        private ObjectId Lookup(string handle)
        {
            DBObject obj = null;
            if (handle != null)
            {
                Handles.TryGetValue(handle, out obj);
            }
            return new ObjectId(obj);
        }

        private static Entity ReadEntity(DxfRecord rec)
        {
            switch (rec.Type)
            {
                case "INSERT":
                case "ACAD_TABLE":
                    BlockReference reference = rec.Type == "INSERT" ? new BlockReference() : new Table();
                    reference.Name = rec.Text(2);
                    reference.Position = rec.Point(10);
                    if (rec.Type == "INSERT")
                    {
                        reference.ScaleX = rec.Num(41, 1);
                        reference.ScaleY = rec.Num(42, 1);
                        reference.ScaleZ = rec.Num(43, 1);
                        reference.Rotation = rec.Num(50, 0) * Math.PI / 180;
                    }
                    return reference;
                case "DIMENSION":
                    Dimension dimension = new Dimension();
                    dimension.DimBlockPosition = rec.Point(12);
                    return dimension;
                case "HATCH":
                    return ReadHatch(rec);
                default:
                    // Any other entity type becomes a bare Entity with no geometry and no layer,
                    // whereas the library builds a Line, Circle, Polyline and so on.
                    return new Entity();
            }
        }

        private static Hatch ReadHatch(DxfRecord rec)
        {
            // The loops follow the loop count (91), each starting at its flags (92); 75 ends them.
            Hatch hatch = new Hatch();
            int count = rec.Codes.Count;
            int first = Math.Max(rec.Find(91, 0, count), 0);
            int end = rec.Find(75, first, count);
            if (end < 0)
            {
                end = count;
            }
            int start = rec.Find(92, first, end);
            while (start >= 0)
            {
                int next = rec.Find(92, start + 1, end);
                int stop = next < 0 ? end : next;
                // The loop ends with the count of its source objects (97) and their handles (330).
                int sources = stop;
                for (int i = start + 1; i < stop; i++)
                {
                    if (rec.Codes[i] == 97)
                    {
                        sources = i;
                    }
                }
                hatch.Loops.Add(ReadLoop(rec, start, sources));
                start = next;
            }
            return hatch;
        }

        private static HatchLoop ReadLoop(DxfRecord rec, int from, int to)
        {
            HatchLoop loop = new HatchLoop((HatchLoopTypes)(int)rec.Num(from));
            if ((loop.LoopType & HatchLoopTypes.Polyline) != 0)
            {
                // Vertices are 10/20, each followed by its bulge (42) when the loop has bulges.
                for (int i = from + 1; i < to; i++)
                {
                    if (rec.Codes[i] == 10)
                    {
                        loop.Polyline.Add(new BulgeVertex(rec.At(i), 0));
                    }
                    else if (rec.Codes[i] == 42)
                    {
                        loop.Polyline[loop.Polyline.Count - 1].Bulge = rec.Num(i);
                    }
                }
                return loop;
            }
            // Each edge starts at its type (72).
            int edge = rec.Find(72, from + 1, to);
            while (edge >= 0)
            {
                int next = rec.Find(72, edge + 1, to);
                loop.Curves.Add(ReadEdge(rec, edge, next < 0 ? to : next));
                edge = next;
            }
            return loop;
        }

        private static Curve2d ReadEdge(DxfRecord rec, int from, int to)
        {
            int type = (int)rec.Num(from);
            Point2d first = rec.At(rec.Find(10, from, to));
            if (type == 1)
            {
                return new LineSegment2d(first, rec.At(rec.Find(11, from, to)));
            }
            if (type == 4)
            {
                Point2dCollection controlPoints = new Point2dCollection();
                for (int i = from; i < to; i++)
                {
                    if (rec.Codes[i] == 10)
                    {
                        controlPoints.Add(rec.At(i));
                    }
                }
                // Only the control points are kept, and the edge's degree, knots and weights are
                // dropped; the library's NurbCurve2d carries all of them.
                return new NurbCurve2d(controlPoints);
            }
            // Arcs (2) and elliptical arcs (3) around the centre 10/20, from angle 50 to 51 in
            // degrees; a clockwise one (73 = 0) measures its angles clockwise.
            double start = rec.Num(50, 0, from, to) * Math.PI / 180;
            double end = rec.Num(51, 0, from, to) * Math.PI / 180;
            if (end < start)
            {
                end += 2 * Math.PI;
            }
            double turn = rec.Num(73, 1, from, to) == 0 ? -1 : 1;
            if (type == 2)
            {
                double radius = rec.Num(40, 0, from, to);
                return new CircularArc2d(first, start, end, turn < 0,
                    new Point2d(first.X + radius * Math.Cos(start), first.Y + turn * radius * Math.Sin(start)),
                    new Point2d(first.X + radius * Math.Cos(end), first.Y + turn * radius * Math.Sin(end)));
            }
            Point2d major = rec.At(rec.Find(11, from, to));
            double ratio = rec.Num(40, 1, from, to);
            return new EllipticalArc2d(OnEllipse(first, major, ratio, turn * start), OnEllipse(first, major, ratio, turn * end));
        }

        // The point of the ellipse that lies at this angle from its major axis (11/21, from the centre).
        private static Point2d OnEllipse(Point2d center, Point2d major, double ratio, double angle)
        {
            double t = Math.Atan2(Math.Sin(angle) / ratio, Math.Cos(angle));
            return new Point2d(center.X + Math.Cos(t) * major.X - Math.Sin(t) * ratio * major.Y,
                               center.Y + Math.Cos(t) * major.Y + Math.Sin(t) * ratio * major.X);
        }

        private static SpatialFilter ReadFilter(DxfRecord rec)
        {
            SpatialFilter filter = new SpatialFilter();
            filter.Definition = new SpatialFilterDefinition();
            filter.Definition.Points = new Point2dCollection();
            List<double> values = new List<double>();
            for (int i = 0; i < rec.Codes.Count; i++)
            {
                if (rec.Codes[i] == 10)
                {
                    filter.Definition.Points.Add(rec.At(i));
                }
                else if (rec.Codes[i] == 40)
                {
                    values.Add(rec.Num(i));
                }
            }
            // The last 24 values of 40 are two matrices; the first is the original inverse block transform.
            filter.OriginalInverseBlockTransform = new Matrix3d(values.GetRange(values.Count - 24, 12).ToArray());
            return filter;
        }
    }
}
