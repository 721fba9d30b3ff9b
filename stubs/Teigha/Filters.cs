// Stand-in for the Teigha .NET library, which reads the drawing from an ASCII DXF file.
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Teigha.DatabaseServices.Filters
{
    public class SpatialFilter : DBObject
    {
        public Matrix3d OriginalInverseBlockTransform { get; internal set; }
        public SpatialFilterDefinition Definition { get; internal set; }

        public void CopyFrom(DBObject source)
        {
            SpatialFilter filter = (SpatialFilter)source;
            OriginalInverseBlockTransform = filter.OriginalInverseBlockTransform;
            Definition = filter.Definition;
        }
    }

    public class SpatialFilterDefinition
    {
        internal Point2dCollection Points;

        // The clip boundary in the filter's own space.
        public Point2dCollection GetPoints()
        {
            return Points;
        }
    }
}
