/*
 * Runs xUnit checks of DimensionBlockRelation against sample.dxf, which the constructor loads
 * again for each test, because xUnit builds a new class instance for every test. Single values are
 * compared exactly, and number arrays go through Near, which checks the length first and then each
 * element. One test writes a header-only drawing to a temporary file and shows that a second
 * SetFileInfo replaces every result of the first.
 */
using System;
using System.IO;
using DWGDimensionBlockRelation;
using Xunit;

namespace DWGDimensionBlockRelation.Tests
{
    // Each test loads the sample drawing (samples/sample.dxf) as the host does.
    public class DimensionBlockRelationTests
    {
        private readonly DWGDimBlockRelationInf Relation = new DimensionBlockRelation();

        public DimensionBlockRelationTests()
        {
            Relation.SetFileInfo(Path.Combine(AppContext.BaseDirectory, "sample.dxf"));
        }

        private static void Near(double[] expected, double[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
            {
                // With precision 6, both values are rounded to six decimals before they are
                // compared, so 40.5 and 40.5000004 count as equal.
                Assert.Equal(expected[i], actual[i], 6);
            }
        }

        [Fact]
        public void ReadsScaleUnitAndDimensionAndTableRelations()
        {
            Assert.Equal(2.5, Relation.GetAllScale());
            Assert.Equal(4, Relation.GetUnit());
            Assert.Equal("1A0|*D1|1A1|*D2|1B0|*T1", Relation.GetRelations());
            // 1A0 has no group 12; the table's position is its first 10, not its cell's.
            Near(new double[] { 0, 0, 5, 7, 20, 30 }, new double[] {
                Relation.GetDimPointX("1A0"), Relation.GetDimPointY("1A0"), Relation.GetDimPointX("1A1"),
                Relation.GetDimPointY("1A1"), Relation.GetDimPointX("1B0"), Relation.GetDimPointY("1B0") });
        }

        [Fact]
        public void LoadingAnotherDrawingDropsTheFirstOnesResults()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dxf");
            // Codes and values alternate line by line. The only content is a header with $LTSCALE
            // set to 3: no tables, blocks, entities or objects.
            File.WriteAllText(path, "0\nSECTION\n2\nHEADER\n9\n$LTSCALE\n40\n3\n0\nENDSEC\n0\nEOF\n");
            Relation.SetFileInfo(path);
            // The file is deleted before any query, so the asserts below can pass only if
            // SetFileInfo took everything it needs while loading.
            File.Delete(path);

            Assert.Equal(3, Relation.GetAllScale());
            Assert.Equal("", Relation.GetRelations());
            Assert.Equal("", Relation.GetHatchHandles());
            // 1C0 was a hatch in the sample, but after the reload it has 0 loops, just like an
            // unknown handle.
            Assert.Equal(0, Relation.GetHatchDataCnt("1C0"));
            Assert.Equal("", Relation.GetHasClipBlockRefHandles());
            // A handle with no clip gives null, not an empty array.
            Assert.Null(Relation.GetClipPtsDataByHandle("1D1"));
        }

        [Fact]
        public void MissingFileThrows()
        {
            Assert.ThrowsAny<Exception>(() => Relation.SetFileInfo(Path.Combine(AppContext.BaseDirectory, "missing.dxf")));
        }

        [Fact]
        public void ReadsHatchLoops()
        {
            Assert.Equal("1C0|1C1", Relation.GetHatchHandles());
            Assert.Equal(2, Relation.GetHatchDataCnt("1C0"));
            // Outer polyline loop: its bulge 1 segment is a half circle around (10, 5).
            Near(new double[] { 0, 0, 10, 0, 0, 10, 0, 10, 5, 180, 10, 10, 0, 10, 0, 0, 10, 0, 0, 0 }, Relation.GetHatchData("1C0", 0));
            Near(new double[] { 3, 3, 6, 3, 0, 6, 3, 6, 6, 0, 6, 6, 3, 6, 0, 3, 6, 3, 3, 0 }, Relation.GetHatchData("1C0", 1));
            Assert.Equal(3, Relation.GetHatchLoopType("1C0", 0));
            Assert.Equal(16, Relation.GetHatchLoopType("1C0", 1));
        }

        [Fact]
        public void ClockwiseArcEdgeHasNegativeSweepFromItsStartPoint()
        {
            double[] data = Relation.GetHatchData("1C1", 0);
            // The arc starts at (30, -2), turns around the centre (30, 0) and sweeps -90, so its
            // clockwise direction shows up as a negative sweep.
            Near(new double[] { 30, -2, 30, 0, -90 }, data[0..5]);
        }

        [Fact]
        public void EdgeGivenTwiceInReverseIsKeptOnce()
        {
            double[] data = Relation.GetHatchData("1C1", 0);
            // After the arc come just two straight edges, (28, 0) to (30, 0) and (30, -2) to (30,
            // 0), each ending in 0.
            Near(new double[] { 28, 0, 30, 0, 0, 30, -2, 30, 0, 0 }, data[5..]);
            // Edges shorter than one unit are not duplicates of each other.
            Near(new double[] { 40, -1, 40.5, -1, 0, 40.5, -1, 40.5, -0.5, 0, 40.5, -0.5, 40, -1, 0 }, Relation.GetHatchData("1C1", 2));
        }

        [Fact]
        public void EllipseGivesItsEndPointsAndSplineItsFirstControlPoint()
        {
            // The ellipse edge runs from (54, 0) to (46, 0), and the spline gives (46, 0) as both
            // of its points.
            Near(new double[] { 54, 0, 46, 0, 0, 46, 0, 46, 0, 0 }, Relation.GetHatchData("1C1", 1));
        }

        [Fact]
        public void UnknownHatchHasNoData()
        {
            Assert.Equal(0, Relation.GetHatchDataCnt("FFFF"));
        }

        [Fact]
        public void ClipOutlineFollowsTheMovedReference()
        {
            Assert.Equal("1D1", Relation.GetHasClipBlockRefHandles());
            // The outline comes as x, y pairs for four corners: (50, 20), (50, 28), (46, 28) and
            // (46, 20).
            Near(new double[] { 50, 20, 50, 28, 46, 28, 46, 20 }, Relation.GetClipPtsDataByHandle("1D1"));
        }

        [Fact]
        public void UnclippedReferenceHasNoOutline()
        {
            Assert.Null(Relation.GetClipPtsDataByHandle("1D0"));
        }
    }
}
