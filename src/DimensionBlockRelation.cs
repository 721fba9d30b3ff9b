/*
 * Reads a DWG file once through the Teigha runtime and caches, keyed by entity handle, the data a
 * COM client queries afterwards: dimension and table positions with their block or table names,
 * hatch boundary loops flattened into arrays of doubles, and the clip boundaries of block
 * references that carry a spatial filter. SetFileInfo must be called first. It resets the caches,
 * and GetRelation opens the database and reads its linetype scale and linear units.
 * ReadDimBlockRelation then walks every block table record and fills the hashtables and the
 * pipe-delimited handle strings. The public getters only read that cached state, and the private
 * geometry helpers turn polyline bulges and arc curves into a start point, a centre and a sweep
 * angle in degrees.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Teigha.DatabaseServices;
using Teigha.DatabaseServices.Filters;
using Teigha.Runtime;
using Teigha.Geometry;
using System.Collections;






namespace DWGDimensionBlockRelation
{
    //可以定自己喜欢的名字 序列号，必须唯一，如果动不动地换，每次都要重新注册  
    [Guid("6A79556D-C44A-4915-85DF-770803F37F53")]

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("DWGDimensionBlockRelation.DimensionBlockRelation")]
    public class DimensionBlockRelation : DWGDimBlockRelationInf
    {
        /// <summary>
        /// Linetype scale of the drawing (Db.Ltscale), set on each SetFileInfo call and returned by
        /// GetAllScale.
        /// </summary>
        private double AllScale;
        /// <summary>
        /// Linear units value of the drawing (Db.Lunits), returned unchanged by GetUnit.
        /// </summary>
        private int AllUnit;

        /// <summary>
        /// Dimension and table pairs as "handle|name|handle|name…", where the name is the
        /// dimension's block name or the table's name. Its leading '|' is trimmed once the scan
        /// finishes.
        /// </summary>
        private string DimRelations;

        private string FileName;
        /// <summary>
        /// Maps a dimension or table handle string to a Point3d: the dimension block position or
        /// the table position. Each key is the same handle text that appears in DimRelations.
        /// </summary>
        public Hashtable DimPoints;

        /// <summary>
        /// Maps a hatch handle string to a List&lt;double[]&gt;, with one array per stored boundary
        /// loop in the five-doubles-per-edge layout built in ReadDimBlockRelation.
        /// </summary>
        private Hashtable Hatchs;
        /// <summary>
        /// Maps a hatch handle string to an int[] of loop types. Entry n belongs to loop n of the
        /// matching Hatchs list.
        /// </summary>
        private Hashtable HatchHoleInfos;
        /// <summary>
        /// Pipe-separated handles of the hatches that have at least one stored loop, with no
        /// leading '|' after a successful scan.
        /// </summary>
        private string Hatchhandles;

        /// <summary>
        /// Pipe-separated handles of the block references found with an ACAD_FILTER/SPATIAL clip.
        /// </summary>
        private string ClipBlockRefHandles;
        /// <summary>
        /// Maps a clipped block reference handle string to its boundary as a flat array [x0, y0,
        /// x1, y1, …].
        /// </summary>
        private Hashtable ClipPoints;


        /// <summary>
        /// Entry point that must run before any getter, since the getters read only the collections
        /// and strings filled here. Every call swaps in new hashtables, so data from a previous
        /// file is dropped even if the new read fails partway.
        /// </summary>
        public void SetFileInfo(string FilePath)
        {
            DimPoints = new Hashtable();
            Hatchs = new Hashtable();
            HatchHoleInfos = new Hashtable();

            ClipPoints = new Hashtable();

            FileName = FilePath;

            // Does all the work at once. Nothing reads the drawing later, so the getters never
            // touch the DWG again.
            GetRelation();
        }

        private void GetRelation()
        {
            // The Services scope wraps the database's whole lifetime, so the database is disposed
            // before the runtime scope ends. Only strings, Point3d values and arrays are kept, so
            // the caches hold no reference to either object.
            using (new Services())
            {
                using (Database Db = new Database(false, false))
                {
                    // Opens the file read-only with sharing allowed, and allows code-page
                    // conversion of its text.
                    Db.ReadDwgFile(FileName, FileOpenMode.OpenForReadAndAllShare, true, "");
                    AllScale = Db.Ltscale;
                    AllUnit = Db.Lunits;

                    ReadDimBlockRelation(Db);
                }
            }
        }

        /// <summary>
        /// Single pass over the opened database that fills every cache. Each entity is read at most
        /// once, and the three strings are rebuilt from empty on each call.
        /// </summary>
        private void ReadDimBlockRelation(Database pDb)
        {
            DimRelations = "";
            Hatchhandles = "";
            ClipBlockRefHandles = "";
            

            // Clears the lock flag on each non-erased layer so that its entities can be opened.
            // Nothing saves the database here, so the change stays in the in-memory copy and the
            // file on disk is untouched.
            using (LayerTable pLayerTable = pDb.LayerTableId.GetObject(OpenMode.ForWrite) as LayerTable)
            {
                 foreach (ObjectId itemId in pLayerTable)
                {
                    if (!itemId.IsErased)
                    {
                        using (LayerTableRecord pRecord = itemId.GetObject(OpenMode.ForWrite) as LayerTableRecord)
                        {    //图层锁定默认是开启的，需关闭锁定
                            if (pRecord.IsLocked)
                            {
                                pRecord.IsLocked = false;
                            }
                        }
                    }
                }
            }

            try
            {
                using (BlockTable pBlockCltn = pDb.BlockTableId.GetObject(OpenMode.ForRead) as BlockTable)
                {
                    // Visits every block table record, layouts and block definitions alike.
                    // Dimensions, tables and hatches nested inside block definitions are therefore
                    // collected too, with their definition-space coordinates.
                    foreach (ObjectId blockId in pBlockCltn)
                    {
                        //遍历块表记录
                        using (BlockTableRecord btr = blockId.GetObject(OpenMode.ForRead) as BlockTableRecord)
                        {
                            foreach (ObjectId Id in btr)
                            {
                                //INSERT
                                if (Id.ObjectClass.DxfName == "INSERT")
                                {
                                    using (BlockReference BlkRef = Id.GetObject(OpenMode.ForRead) as BlockReference)
                                    {
                                        if (!BlkRef.ExtensionDictionary.IsNull)
                                        {
                                                using (DBDictionary entDict = BlkRef.ExtensionDictionary.GetObject(OpenMode.ForRead) as DBDictionary)
                                                {
                                                    if (entDict.Contains("ACAD_FILTER"))
                                                    {
                                                        using (DBDictionary filterDict = entDict.GetAt("ACAD_FILTER").GetObject(OpenMode.ForRead) as DBDictionary)
                                                        {
                                                            if (filterDict.Contains("SPATIAL"))
                                                            {
                                                                using (DBObject spatialFltrObj = filterDict.GetAt("SPATIAL").GetObject(OpenMode.ForRead))
                                                                {
                                                                    // The stored SPATIAL object is copied into a new
                                                                    // SpatialFilter to get typed access to its
                                                                    // definition and transforms.
                                                                    using (SpatialFilter spatialFilter = new SpatialFilter())
                                                                    {
                                                                        string blockRefHandle = BlkRef.Handle.ToString();
                                                                        // The handle is appended before the boundary is
                                                                        // computed. If a later step throws, the exception
                                                                        // goes to the caller through the outer catch.
                                                                        ClipBlockRefHandles = ClipBlockRefHandles+ "|" + blockRefHandle;
                                                                        spatialFilter.CopyFrom(spatialFltrObj);


                                                                        // Each boundary point is transformed first by the
                                                                        // filter's stored inverse block transform and then
                                                                        // by the reference's current BlockTransform. Matrix
                                                                        // products do not commute, so swapping the two calls
                                                                        // gives different coordinates.
                                                                        Matrix3d xform = spatialFilter.OriginalInverseBlockTransform;

                                                                        SpatialFilterDefinition afilterDefinition = spatialFilter.Definition;

                                                                        Point2dCollection plycol = afilterDefinition.GetPoints();
                                                                        int aCount = plycol.Count;
                                                                        // Two doubles per boundary vertex. The Z value is
                                                                        // set to 0 before the transforms, and only X and Y
                                                                        // are kept afterwards.
                                                                        double[] aData = new double[aCount * 2];

                                                                        for (int i = 0; i < aCount; i++)
                                                                        {
                                                                            Point3d ClipPoint = new Point3d(plycol[i].X, plycol[i].Y, 0);
                                                                            ClipPoint = ClipPoint.TransformBy(xform);
                                                                            ClipPoint = ClipPoint.TransformBy(BlkRef.BlockTransform);

                                                                            aData[i * 2] = ClipPoint.X;
                                                                            aData[i * 2 + 1] = ClipPoint.Y;
                                                                        }
                                                                        // A clipped reference with an empty boundary is
                                                                        // still stored, as a zero-length array.
                                                                        ClipPoints.Add(blockRefHandle, aData);
                                                                    
                                                                    }
                                                                }

                                                            }
                                                        }
                                                    }
                                                }
                                        }
                                    }
                                }
                                // A separate test from the INSERT branch. A DXF name matches at
                                // most one branch, and the pattern-matching checks below then pick
                                // the concrete type.
                                if (Id.ObjectClass.DxfName == "DIMENSION" || Id.ObjectClass.DxfName == "HATCH" || Id.ObjectClass.DxfName == "ACAD_TABLE")
                                {
                                    using (Entity pEntity = Id.GetObject(OpenMode.ForRead) as Entity)
                                    {

                                        //遍历对象
                                        if (pEntity is Dimension)
                                        {
                                            Dimension pDimension = pEntity as Dimension;
                                            // A dimension without a block record is skipped
                                            // entirely, so it appears neither in DimRelations nor
                                            // in DimPoints.
                                            if (!pDimension.DimBlockId.IsNull)
                                            {
                                                string pDimensionBlockName;

                                                using (BlockTableRecord pDimensionBlock = pDimension.DimBlockId.GetObject(OpenMode.ForRead) as BlockTableRecord)
                                                {
                                                    pDimensionBlockName = pDimensionBlock.Name;
                                                }


                                                // Handle is formatted by its ToString, which gives
                                                // the same text used as the DimPoints key on the
                                                // next lines. A client can therefore split the
                                                // string on '|' and look up each handle.
                                                DimRelations = DimRelations + "|" + pDimension.Handle + "|" + pDimensionBlockName;
                                                Point3d DimPoint = pDimension.DimBlockPosition;
                                                DimPoints.Add(pDimension.Handle.ToString(), DimPoint);
                                            }
                                        }


                                        if (pEntity is Table)
                                        {
                                            Table pTable = pEntity as Table;
                                            // The table's insertion position is used as its point,
                                            // in the same DimPoints map as the dimensions.
                                            Point3d TablePoint = pTable.Position;

                                            //目前只启用名称，暂不支持单元格中获取TableStyleId(公共样式)，
                                            DimRelations = DimRelations + "|" + pTable.Handle + "|" + pTable.Name;
                                            DimPoints.Add(pTable.Handle.ToString(), TablePoint);

                                        }

                                        //取出图案填充边界对象的边界数据
                                        if (pEntity is Hatch)
                                        {
                                            Hatch pHatch = pEntity as Hatch;

                                            string hatchHandle = pHatch.Handle.ToString();

                                            //一个Hatch中可能有多个Loop的数据，所以每个Hatch取出的数据成员为List<double[]>
                                            List<double[]> HatchLoopAllData = new List<double[]>();

                                            // aHatchHoleInfo is sized to all loops of the hatch.
                                            // Loops that yield no edges are skipped later, so its
                                            // trailing entries can stay 0.
                                            int loopCount = pHatch.NumberOfLoops;
                                            int[] aHatchHoleInfo = new int[loopCount];
                                            for (int i = 0; i < loopCount; i++)
                                            {
                                                List<Edge> HatchEdgeData = new List<Edge>();

                                                // Polyline loops carry vertices with bulges instead
                                                // of curve objects, so their edges are built by hand
                                                // here. All other loops go through GetEdgeInfo.
                                                if ((pHatch.LoopTypeAt(i) & HatchLoopTypes.Polyline) != 0)
                                                {
                                                    HatchLoop pHatchLoop = pHatch.GetLoopAt(i);
                                                    int vertices = pHatchLoop.Polyline.Count;

                                                    for (int j = 0; j < pHatchLoop.Polyline.Count; j++)
                                                    {
                                                        Edge pEdge = new Edge();

                                                        pEdge.EdgeType = "Edge";

                                                        double X1 = pHatchLoop.Polyline[j].Vertex.X;
                                                        double Y1 = pHatchLoop.Polyline[j].Vertex.Y;
                                                        double X2;
                                                        double Y2;

                                                        // The last vertex joins back to the first, so an
                                                        // n-vertex loop yields n edges.
                                                        if (j != vertices - 1)
                                                        {
                                                            X2 = pHatchLoop.Polyline[j + 1].Vertex.X;
                                                            Y2 = pHatchLoop.Polyline[j + 1].Vertex.Y;
                                                        }
                                                        else
                                                        {
                                                            X2 = pHatchLoop.Polyline[0].Vertex.X;
                                                            Y2 = pHatchLoop.Polyline[0].Vertex.Y;
                                                        }
                                                        // A bulge is tan(sweep/4), so the sweep is
                                                        // 4·atan(bulge) in degrees. Example: bulge 1 → 4·45°
                                                        // = 180° (semicircle); bulge 0.4142 → about 90°; a
                                                        // negative bulge gives a clockwise, negative sweep.
                                                        double SA = toDegree(4 * Math.Atan(pHatchLoop.Polyline[j].Bulge));

                                                        pEdge.StartPoint = new Point2d(X1, Y1);
                                                        pEdge.EndPoint = new Point2d(X2, Y2);
                                                        pEdge.SweepAngle = SA;
                                                        pEdge.Closed = false;

                                                        // Only a sweep at least 0.00001 degrees away from
                                                        // zero makes an arc. Anything smaller stays a
                                                        // straight "Edge".
                                                        if (!IsEqual(SA, 0))
                                                        {
                                                            // X2 and Y2 are reused as the out targets for the
                                                            // centre. EndPoint already holds its own copy of the
                                                            // end point, so overwriting them does not change it.
                                                            GetCircleCenter(X1, Y1, X2, Y2, SA, out X2, out Y2);
                                                            pEdge.EdgeType = "CircularArc";
                                                            pEdge.Center = new Point2d(X2, Y2);
                                                        }

                                                        HatchEdgeData.Add(pEdge);
                                                    }
                                                }
                                                else
                                                {
                                                    // Any exception while reading the curves is
                                                    // swallowed. The loop keeps the edges read before
                                                    // the failure, and the scan goes on with the next
                                                    // loop.
                                                    try
                                                    {
                                                        Curve2dCollection EdgeColl = pHatch.GetLoopAt(i).Curves;

                                                        for (int j = 0; j < EdgeColl.Count; j++)
                                                        {
                                                            Edge hatchEdge = GetEdgeInfo(EdgeColl[j]);
                                                            HatchEdgeData.Add(hatchEdge);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }

                                                //由于DWG设计了半边结构，对于严格相邻的顶边会有两个，所以需要删除重复（切记只能删去一个）
                                                for (int j = 0; j < HatchEdgeData.Count - 1; )
                                                {
                                                    // Duplicate pass: two straight edges running in
                                                    // opposite directions between the same points, or
                                                    // any two edges with equal start and end points,
                                                    // count as one. Only the earlier of the pair is
                                                    // removed.
                                                    Edge EdgeData1 = HatchEdgeData[j];
                                                    bool isFind = false;
                                                    for (int k = j + 1; k < HatchEdgeData.Count; k++)
                                                    {
                                                        Edge EdgeData2 = HatchEdgeData[k];

                                                        //原来的错误有二：1.Sweep位移只有Edge是这样的，弧线不满足；2.除非是个非常窄的面，否则两个非Sweep的线不可以会借起点或终点一边相等来判定。
                                                        if ((EdgeData1.EdgeType == "Edge" && EdgeData2.EdgeType == "Edge" && IsEqualDouble(EdgeData1.StartPoint.X, EdgeData2.EndPoint.X) && IsEqualDouble(EdgeData1.StartPoint.Y, EdgeData2.EndPoint.Y)
                                                                                               && IsEqualDouble(EdgeData1.EndPoint.X, EdgeData2.StartPoint.X) && IsEqualDouble(EdgeData1.EndPoint.Y, EdgeData2.StartPoint.Y))
                                                           ||
                                                           (IsEqualDouble(EdgeData1.StartPoint.X, EdgeData2.StartPoint.X) && IsEqualDouble(EdgeData1.StartPoint.Y, EdgeData2.StartPoint.Y)
                                                                     && IsEqualDouble(EdgeData1.EndPoint.X, EdgeData2.EndPoint.X) && IsEqualDouble(EdgeData1.EndPoint.Y, EdgeData2.EndPoint.Y))
                                                           )
                                                        {
                                                            // The element after j shifts into slot j, so j is
                                                            // not advanced. Example: [A→B, C→D, B→A] at j=0
                                                            // matches k=2 and becomes [C→D, B→A], and j=0 is
                                                            // tested again.
                                                            HatchEdgeData.RemoveAt(j);
                                                            isFind = true;
                                                            break;
                                                        }
                                                    }
                                                    if (!isFind)
                                                    {
                                                        j++;
                                                    }
                                                }

                                                //记录相关数据
                                                int edgeCount = HatchEdgeData.Count;
                                                // A loop that ends up with no edges gets no array
                                                // and no loop-type entry.
                                                if (edgeCount > 0)
                                                {
                                                    // Each edge takes five doubles. A straight edge
                                                    // stores start X, start Y, end X, end Y and 0. An
                                                    // arc stores start X, start Y, centre X, centre Y
                                                    // and its sweep in degrees.
                                                    double[] aData = new double[edgeCount * 5];
                                                    for (int j = 0; j < edgeCount; j++)
                                                    {
                                                        Edge aEdge = HatchEdgeData[j];
                                                        int istart = j * 5;

                                                        if (aEdge.EdgeType == "Edge")
                                                        {
                                                            aData[istart] = aEdge.StartPoint.X;
                                                            aData[istart + 1] = aEdge.StartPoint.Y;
                                                            aData[istart + 2] = aEdge.EndPoint.X;
                                                            aData[istart + 3] = aEdge.EndPoint.Y;
                                                            // A zero fifth value marks a straight segment.
                                                            // Splines and other non-arc curves from GetEdgeInfo
                                                            // are also written this way, using their start and
                                                            // end points.
                                                            aData[istart + 4] = 0;
                                                        }
                                                        else
                                                        {
                                                            // The arc's end point is not stored. It is found by
                                                            // rotating the start point about the centre by the
                                                            // sweep angle.
                                                            aData[istart] = aEdge.StartPoint.X;
                                                            aData[istart + 1] = aEdge.StartPoint.Y;
                                                            aData[istart + 2] = aEdge.Center.X;
                                                            aData[istart + 3] = aEdge.Center.Y;
                                                            aData[istart + 4] = aEdge.SweepAngle;
                                                        }
                                                    }
                                                    HatchLoopAllData.Add(aData);
                                                    // The type is written at the index of the array just
                                                    // added, not at i, so GetHatchLoopType(h, n) always
                                                    // describes GetHatchData(h, n), even when earlier
                                                    // loops were skipped.
                                                    aHatchHoleInfo[HatchLoopAllData.Count - 1] = (int)pHatch.GetLoopAt(i).LoopType;
                                                }
                                            }

                                            //一个Hatch中可能有多个Loop的数据，所以每个Hatch取出的数据成员为List<double[]>
                                            if (HatchLoopAllData.Count != 0)
                                            {
                                                // A hatch with no stored loops is left out of all
                                                // three structures, so GetHatchDataCnt returns 0 for
                                                // it.
                                                Hatchs.Add(hatchHandle, HatchLoopAllData);
                                                HatchHoleInfos.Add(hatchHandle, aHatchHoleInfo);

                                                Hatchhandles = Hatchhandles + "|" + hatchHandle;
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }

                    // If the scan throws, this trim is skipped and the exception goes on to the
                    // caller, as the partial strings are not to be used.
                    DimRelations = DimRelations.TrimStart('|');
                    Hatchhandles = Hatchhandles.TrimStart('|');
                    ClipBlockRefHandles = ClipBlockRefHandles.TrimStart('|');
                }
            }
            catch (System.Exception ex)
            {

                // The exception is written to the console and rethrown with its original stack, so
                // SetFileInfo fails for the COM caller.
                Console.WriteLine("  异常 : {0}", ex);
                throw;

            }
        }


        /// <summary>
        /// 获得比例大小
        /// </summary>
        /// <returns></returns>
        public double GetAllScale()
        {
            // Returns the linetype scale read by the last SetFileInfo call.
            return AllScale;
        }

        /// <summary>
        /// 获取文件单位
        /// </summary>
        /// <returns></returns>
        public int GetUnit()
        {
            // Returns the raw Lunits value from the drawing header.
            return AllUnit;
        }


        /// <summary>
        /// 获得标注点千古党，填充hash,存放位置坐标点
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public double GetDimPointX(string handle)
        {
            // The handle must be a key in DimPoints, that is, one listed in GetRelations. For any
            // other handle the Hashtable returns null and unboxing it to Point3d throws.
            Point3d p3d = (Point3d)DimPoints[handle];
            return p3d.X;
        }

        /// <summary>
        /// 获得标注点千古党，填充hash,存放位置坐标点
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public double GetDimPointY(string handle)
        {
            // Same lookup and precondition as GetDimPointX, returning the Y value.
            Point3d p3d = (Point3d)DimPoints[handle];
            return p3d.Y;
        }

        /// <summary>
        /// 获取dim和块名的对应数据
        /// </summary>
        /// <returns></returns>
        public string GetRelations()
        {
            // Returns the pairs as "handle|name|handle|name…". After splitting on '|', even
            // positions hold handles and odd positions hold names.
            return DimRelations; 
        }

        /// <summary>
        /// 获得hatch，句柄数据HatchHandles
        /// </summary>
        /// <returns></returns>
        public string GetHatchHandles()
        {
            // Returns the handles to pass to the hatch getters.
            return Hatchhandles;
        }

        /// <summary>
        /// Hatchs取出图案填充数据
        /// </summary>
        /// <param name="HatchHandle"></param>
        /// <returns></returns>
        public int GetHatchDataCnt(string HatchHandle)
        {
            // The only hatch getter that checks the key first, so it returns 0 for an unknown
            // handle instead of throwing.
            if (Hatchs.Contains(HatchHandle))
            {
                List<double[]> aData = (List<double[]>)Hatchs[HatchHandle];
                return aData.Count;
            }
            return 0;
        }

        /// <summary>
        /// 从hatch的data数据中得到指定Loop的边界点
        /// </summary>
        /// <param name="HatchHandle"></param>
        /// <param name="Index"></param>
        /// <returns></returns>
        public double[] GetHatchData(string HatchHandle, int Index)
        {
            // Index must be between 0 and GetHatchDataCnt(HatchHandle) − 1. An unknown handle
            // makes the list null, and the indexing then throws.
            List<double[]> aData = (List<double[]>)Hatchs[HatchHandle];
            return aData[Index];
        }

        /// <summary>
        /// 从HatchHoleInfos中获取指定Loop的类型
        /// </summary>
        /// <param name="HatchHandle"></param>
        /// <param name="Index"></param>
        /// <returns></returns>
        public int GetHatchLoopType(string HatchHandle, int Index)
        {
            // Uses the same index as GetHatchData and returns the loop type cast to int. Indexes
            // at or past GetHatchDataCnt fall on trailing entries that were never set and read 0.
            int[] aHole = (int[])HatchHoleInfos[HatchHandle];
            return aHole[Index];
        }

        /// <summary>
        /// 获取剪切块
        /// </summary>
        /// <returns></returns>
        public string GetHasClipBlockRefHandles()
        {
            // Handles to pass one at a time to GetClipPtsDataByHandle.
            return ClipBlockRefHandles;
        }

        /// <summary>
        /// 获取剪切快坐标点
        /// </summary>
        /// <param name="BlockRefHandle"></param>
        /// <returns></returns>
        public double[] GetClipPtsDataByHandle(string BlockRefHandle)
        {
            // The Hashtable indexer returns null for a handle it does not hold, and casting null
            // to double[] keeps it null, so an unknown handle yields null rather than an
            // exception.
            return (double[])ClipPoints[BlockRefHandle];
        }


        //查找下一条直线
        private int FindNextEdge(System.Collections.BitArray IsTranArray, Curve2dCollection edges, Point2d EndPoint)
        {
            // Scans the curves in index order and returns the first one not yet marked in
            // IsTranArray that touches EndPoint at either end, or -1 if none does. The bit array
            // and the curve collection must be the same length.
            int count = IsTranArray.Count;
            int resultIndex = -1;
            for (int i = 0; i < count; i++)
            {
                if (!IsTranArray[i])//若for循环的itemIndex不相等
                {
                    // A match at the start point skips the end-point tests and falls through to
                    // accept the curve. Otherwise both end-point coordinates must match, so either
                    // direction of the curve is accepted.
                    if (!IsEqualDouble(edges[i].StartPoint.X, EndPoint.X) || !IsEqualDouble(edges[i].StartPoint.Y, EndPoint.Y))
                    {
                        if (!IsEqualDouble(edges[i].EndPoint.X, EndPoint.X))
                        {
                            continue;
                        }
                        else if (!IsEqualDouble(edges[i].EndPoint.Y, EndPoint.Y))
                        {
                            continue;
                        }
                    }//若以上四个都满足退出循环
                    resultIndex = i;
                    break;
                }
            }
            return resultIndex;
        }

        //查找没有被访问的直线
        private int FindNotTranEdge(System.Collections.BitArray IsTranArray)
        {
            // Returns the index of the first false bit, or -1 when every bit is set or the array
            // is empty.
            int count = IsTranArray.Count;
            int resultIndex = -1;
            for (int i = 0; i < count; i++)
            {
                if (!IsTranArray[i])
                {
                    resultIndex = i;
                    break;
                }
            }
            return resultIndex;
        }

        ///<summary>
        //根据返回的Bool类型判断当两个相近时是否相等
        ///</summary>
        private bool IsEqualDouble(double double1, double double2)
        {
            // Absolute tolerance of 0.00001 drawing units, inclusive: a difference of exactly the
            // tolerance still counts as equal.
            double tolerance = 0.00001;
            if (Math.Abs(double1 - double2) > tolerance)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        //根据BoundaryEdge获取对应的相关数据
        private Edge GetEdgeInfo(Curve2d pEdge)
        {
            // Turns one boundary curve into an Edge. Only CircularArc2d becomes "CircularArc".
            // Every other curve type, lines and splines included, becomes "Edge", with Center left
            // at its default.
            Edge pDBEdge = new Edge();

            //在Dwg中要判断当前对象是直线、圆弧、多段线还是样条曲线类型
            //只有是圆弧时才有圆心、半径、扫掠角度、起点，终点和弧段起点的切线和弧度参数位置
            if (pEdge.GetType().Name == "CircularArc2d") //圆弧
            {
                CircularArc2d arcEdge = (CircularArc2d)pEdge;

                pDBEdge.EdgeType = "CircularArc";
                //圆心
                pDBEdge.Center = new Point2d(arcEdge.Center.X, arcEdge.Center.Y);
                // Sweep is the difference of the arc's end and start angles in degrees, made
                // negative for clockwise arcs. Example: start 0, end π/2, clockwise → −90.
                pDBEdge.SweepAngle = toDegree(arcEdge.EndAngle) - toDegree(arcEdge.StartAngle);
                if (arcEdge.IsClockWise)
                {
                    pDBEdge.SweepAngle = -pDBEdge.SweepAngle;
                }
            }
            else
            {
                pDBEdge.EdgeType = "Edge";
            }

            // A spline gets its first control point as both start and end, and Closed keeps its
            // default false. In the packed layout this becomes a zero-length straight segment.
            if (pEdge.GetType().Name == "NurbCurve2d")
            {
                NurbCurve2d nurbEdge = (NurbCurve2d)pEdge;
                Point2d firstControlPoint = nurbEdge.DefinitionData.ControlPoints[0];//必须初始化
                pDBEdge.StartPoint = new Point2d(firstControlPoint.X, firstControlPoint.Y);
                pDBEdge.EndPoint = new Point2d(firstControlPoint.X, firstControlPoint.Y);
            }
            else
            {
                //起点
                pDBEdge.StartPoint = new Point2d(pEdge.StartPoint.X, pEdge.StartPoint.Y);
                //终点
                pDBEdge.EndPoint = new Point2d(pEdge.EndPoint.X, pEdge.EndPoint.Y);
                //这个边是否闭合(圆，椭圆，矩形)
                pDBEdge.Closed = pEdge.IsClosed();
            }
            // Closed is set only on the non-spline path. The packing step in ReadDimBlockRelation
            // does not read it.
            return pDBEdge;
        }

        //取半径
        private double GetRadius(double AX, double AY, double BX, double BY, double Angle)
        {

            // Uses the same centre construction as GetCircleCenter, then returns the distance from
            // A to that centre. Example: A(0,0), B(2,0), 90° → offset 1/tan 45° = 1, centre (1,1),
            // radius √2 ≈ 1.414.
            double MidX = (AX + BX) / 2;
            double MidY = (AY + BY) / 2;
            //求圆点
            Double Chord = Math.Sqrt((BX - AX) * (BX - AX) + (BY - AY) * (BY - AY));

            Double YCos = (AY - BY) / Chord;
            Double XCos = (BX - AX) / Chord;

            Double CenterX, CenterY, Offset;
            // Angle is in degrees and converted to radians inside the tangent. A zero angle
            // divides by tan 0, so callers pass only non-zero sweeps.
            Offset = Chord / 2 / Math.Tan((Angle / 2) * (Math.PI / 180));
            CenterX = Offset * YCos + MidX;
            CenterY = Offset * XCos + MidY;

            return Math.Sqrt((AX - CenterX) * (AX - CenterX) + (AY - CenterY) * (AY - CenterY));
        }

        //取圆心中点，用于绘制Hatch中的圆弧
        private void GetCircleCenter(double AX, double AY, double BX, double BY, double Angle, out double CenterX, out double centerY)
        {
            // The centre lies on the perpendicular bisector of the chord AB, at a distance of
            // (chord/2)/tan(sweep/2) from the chord midpoint. Example: A(0,0), B(2,0) with a 180
            // degree sweep gives 1/tan(90°), which is about 0, so the centre is (1,0). A
            // zero-length chord makes Chord zero and the result NaN.
            double MidX = (AX + BX) / 2;
            double MidY = (AY + BY) / 2;
            //求圆点
            Double Chord = Math.Sqrt((BX - AX) * (BX - AX) + (BY - AY) * (BY - AY));

            // (YCos, XCos) is the unit normal to the left of the direction A→B. A positive sweep
            // puts the centre on that side, and a negative sweep makes Offset negative and moves
            // it to the right.
            Double YCos = (AY - BY) / Chord;
            Double XCos = (BX - AX) / Chord;

            Double Offset = Chord / 2 / Math.Tan((Angle / 2) * (Math.PI / 180));
            CenterX = Offset * YCos + MidX;
            centerY = Offset * XCos + MidY;
        }

        //弧度->角度
        private double toDegree(double val)
        {
            // Radians to degrees. Example: π → 180, π/2 → 90.
            return val * 180 / Math.PI;
        }

        //根据返回的Bool类型判断当两个近似时是否相等
        private bool IsEqual(double A, double B)
        {
            // Strict comparison with the same 0.00001 tolerance as IsEqualDouble, so a difference
            // of exactly 0.00001 counts as equal there but not here.
            double tolerance = 0.00001;
            Boolean r = false;
            if (Math.Abs(A - B) < tolerance)
            { r = true; }
            return r;
        }

    }

    /// <summary>
    /// COM-visible interface through which clients call the class. The class has
    /// ClassInterfaceType.None, so these members, in this order, are the whole COM surface.
    /// </summary>
    [Guid("72C70164-B696-4453-9104-76A8EA356F87")]
    [ComVisible(true)]
    public interface DWGDimBlockRelationInf
    {
        /// <summary>
        /// 设置文件
        /// </summary>
        /// <param name="FilePath"></param>
        void SetFileInfo(string FilePath);

        /// <summary>
        /// 获得比例大小
        /// </summary>
        /// <returns></returns>
        double GetAllScale();

        /// <summary>
        /// 获取文件单位
        /// </summary>
        /// <returns></returns>
        int GetUnit();

        /// <summary>
        /// 获得标注点千古党，填充hash,存放位置坐标点
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        double GetDimPointX(string handle);

        /// <summary>
        /// 获得标注点千古党，填充hash,存放位置坐标点
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        double GetDimPointY(string handle);

        /// <summary>
        /// 获取dim和块名的对应数据
        /// </summary>
        /// <returns></returns>
        string GetRelations();

        /// <summary>
        /// 获得hatch，句柄数据
        /// </summary>
        /// <returns></returns>
        string GetHatchHandles();

        /// <summary>
        /// Hatchs取出图案填充数据
        /// </summary>
        /// <returns></returns>
        int GetHatchDataCnt(string HatchHandle);

        /// <summary>
        /// 从hatch的data数据中得到指定Loop的边界点
        /// </summary>
        /// <returns></returns>
        double[] GetHatchData(string HatchHandle, int Index);

        /// <summary>
        /// 获取指定Loop的类型
        /// </summary>
        /// <returns></returns>
        int GetHatchLoopType(string HatchHandle, int Index);

        /// <summary>
        /// 获取剪切块
        /// </summary>
        /// <returns></returns>
        string GetHasClipBlockRefHandles();

        /// <summary>
        /// 获取坐标点
        /// </summary>
        /// <returns></returns>
        double[] GetClipPtsDataByHandle(string BlockRefHandle);
    }


    /// <summary>
    /// One hatch boundary edge, built and then discarded within a single hatch loop. Only its
    /// packed double values outlive ReadDimBlockRelation.
    /// </summary>
    internal struct Edge
    {
        /// <summary>
        /// Either "Edge" or "CircularArc"; the packing step compares against these exact strings.
        /// </summary>
        public string EdgeType;
        /// <summary>
        /// Loop start point in the hatch's own 2D coordinates.
        /// </summary>
        public Point2d StartPoint;
        /// <summary>
        /// End point. For an arc it is not written to the packed array.
        /// </summary>
        public Point2d EndPoint;
        /// <summary>
        /// Set only for arcs. For straight edges it stays the default point and is not packed.
        /// </summary>
        public Point2d Center;
        /// <summary>
        /// Signed sweep in degrees, positive counter-clockwise. It is 0 for straight edges built
        /// from polyline vertices.
        /// </summary>
        public double SweepAngle;
        /// <summary>
        /// Set from IsClosed only for non-spline curves from GetEdgeInfo, and false for polyline
        /// edges.
        /// </summary>
        public bool Closed;
    }
}
