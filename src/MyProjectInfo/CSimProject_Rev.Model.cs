/*
 * Gathers the Revit elements of one or more structural models into per-floor arrays. Levels whose
 * model-ID parameter is non-empty become floors ordered by elevation. GetFloorInfo_Rev must run
 * first, because the element readers place each element by finding its level in Floor_Rev. An
 * element joins only when its own model-ID text names a requested id, and columns and walls go to
 * the floor above their base level. Per-floor element arrays are numbered from 1 with a separate
 * count and are grown by Add; LevelClear deletes one model's levels in a single transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MyClass;

namespace MyProjectInfo
{
    /// <summary>
    /// 读取计算模型对应的Revit模型(构件由模型ID集_TORBELOR参数归属计算模型)
    /// </summary>
    public partial class CSimProject_Rev
    {
        /// <summary>
        /// 获取楼层(计算模型的标高，按标高排序，0为底部标高)
        /// </summary>
        public void GetFloorInfo_Rev(Document doc)
        {
            // With n levels, FloorNum_Rev is n−1 and Floor_Rev[0..n−1] holds one floor per level,
            // lowest first; no levels give −1 and an empty array.
            List<Level> levels = GetModelLevels(doc);
            FloorNum_Rev = levels.Count - 1;
            Floor_Rev = levels.Select(l => new CSimFloor_Rev { levelId_Rev = l.Id }).ToArray();
        }

        /// <summary>
        /// 带模型ID集的标高(由计算模型创建)，按标高排序
        /// </summary>
        internal static List<Level> GetModelLevels(Document doc)
        {
            // Any non-empty model-ID text qualifies a level, whichever ids it lists.
            return new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>()
                .Where(l => !string.IsNullOrEmpty(ModelIds(l))).OrderBy(l => l.Elevation).ToList();
        }

        /// <summary>
        /// 获取各楼层中属于指定计算模型的柱(GetColumnInfo_Rev的modelIdList分支)
        /// </summary>
        private void GetModelColumnInfo_Rev(Document doc, List<int> modelIdList)
        {
            foreach (Element e in new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_StructuralColumns))
            {
                CSimFloor_Rev f = ModelFloor(e, modelIdList, true);
                if (f != null)
                {
                    AddColumn(f, (FamilyInstance)e);
                }
            }
        }

        /// <summary>
        /// 获取各楼层中属于指定计算模型的墙
        /// </summary>
        public void GetWallInfo_Rev(Document doc, List<int> modelIdList, int type, bool ifAll, string str)
        {
            // Every Wall element is read and placed as a vertical member, one floor above its
            // level.
            foreach (Element e in new FilteredElementCollector(doc).OfClass(typeof(Wall)))
            {
                CSimFloor_Rev f = ModelFloor(e, modelIdList, true);
                if (f != null)
                {
                    AddWall(f, (Wall)e);
                }
            }
        }

        /// <summary>
        /// 获取各楼层中属于指定计算模型的梁段
        /// </summary>
        public void GetBeamSpanInfo_Rev(Document doc, List<int> modelIdList)
        {
            // Beams stay on their own level's floor, and one without a LocationCurve makes the
            // cast below throw.
            foreach (Element e in new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_StructuralFraming))
            {
                CSimFloor_Rev f = ModelFloor(e, modelIdList, false);
                if (f == null)
                {
                    continue;
                }
                Curve c = ((LocationCurve)e.Location).Curve;
                Add(ref f.BeamSpan_Rev, ref f.BeamSpanNum_Rev, new CSimBeamSpan_Rev { StPt = c.GetEndPoint(0) * 304.8, EndPt = c.GetEndPoint(1) * 304.8, BeamSpanElement = (FamilyInstance)e });
            }
        }

        /// <summary>
        /// 获取各楼层中属于指定计算模型的楼板
        /// </summary>
        public void GetPlateInfo_Rev(Document doc, int modelId)
        {
            // ToList takes a snapshot first, because each floor is deleted and restored inside the
            // loop.
            foreach (Element e in new FilteredElementCollector(doc).OfClass(typeof(Floor)).ToList())
            {
                CSimFloor_Rev f = ModelFloor(e, new List<int> { modelId }, false);
                if (f == null)
                {
                    continue;
                }
                //临时删除楼板，得到其边线
                ICollection<ElementId> ids;
                using (Transaction trans = new Transaction(doc, "获取板边线"))
                {
                    trans.Start();
                    // Delete returns the floor plus everything removed with it, its sketch lines
                    // included; RollBack restores them all, so the returned ids can still be read
                    // below.
                    ids = doc.Delete(e.Id);
                    trans.RollBack();
                }
                CSimPlate_Rev plate = new CSimPlate_Rev { PlateElement = (Floor)e };
                // Only ModelCurve elements among those ids become outline lines, in millimetres
                // with Z dropped, in the order Delete returned them.
                foreach (ModelCurve line in ids.Select(id => doc.GetElement(id)).OfType<ModelCurve>())
                {
                    XYZ st = line.GeometryCurve.GetEndPoint(0) * 304.8, end = line.GeometryCurve.GetEndPoint(1) * 304.8;
                    plate.OutLineList.Add(new CMyLine { Stx = st.X, Sty = st.Y, Endx = end.X, Endy = end.Y });
                }
                Add(ref f.Plate_Rev, ref f.PlateNum_Rev, plate);
            }
        }

        /// <summary>
        /// 清除指定计算模型对应的标高及构件
        /// </summary>
        public void LevelClear(ExternalCommandData commandData, Document doc, int modelId)
        {
            //先切换到三维视图，标高上的平面视图随标高删除
            View view3D = new FilteredElementCollector(doc).OfClass(typeof(View3D)).FirstOrDefault(v => v.Name == "{三维}") as View;
            if (view3D != null)
            {
                commandData.Application.ActiveUIDocument.ActiveView = view3D;
            }
            // Only the level ids go to Delete; elements that depend on those levels are removed
            // with them.
            List<ElementId> ids = new FilteredElementCollector(doc).OfClass(typeof(Level)).Where(l => IfInModel(l, new[] { modelId })).Select(l => l.Id).ToList();
            using (Transaction trans = new Transaction(doc, "清除模型"))
            {
                trans.Start();
                // Failures raised by the deletion go to MyFailuresPreProcessor before the commit.
                trans.SetFailureHandlingOptions(trans.GetFailureHandlingOptions().SetFailuresPreprocessor(new MyFailuresPreProcessor()));
                doc.Delete(ids);
                trans.Commit();
            }
        }

        /// <summary>
        /// 构件是否属于所列计算模型(模型ID集中按整个数字比较)
        /// </summary>
        internal static bool IfInModel(Element e, IEnumerable<int> modelIdList)
        {
            string ids = ModelIds(e);
            // Splitting on runs of non-digits yields whole numbers: "3,12;7" gives 3, 12 and 7, so
            // id 1 does not match 12; a leading separator yields an empty piece that matches
            // nothing.
            return ids != null && Regex.Split(ids, @"\D+").Intersect(modelIdList.Select(id => id.ToString())).Any();
        }

        /// <summary>
        /// 构件的模型ID集(无此参数时为null)
        /// </summary>
        private static string ModelIds(Element e)
        {
            Parameter para = e.LookupParameter("模型ID集_TORBELOR");
            return para == null ? null : para.AsString();
        }

        /// <summary>
        /// 属于所列计算模型的构件所在楼层(柱、墙以底部标高定位，属上一层)，不属于时为null
        /// </summary>
        private CSimFloor_Rev ModelFloor(Element e, List<int> modelIdList, bool ifVertical)
        {
            FamilyInstance instance = e as FamilyInstance;
            // The level is the element's LevelId, or for a family instance without one, its host's
            // id.
            ElementId levelId = e.LevelId != ElementId.InvalidElementId ? e.LevelId : (instance != null && instance.Host != null ? instance.Host.Id : null);
            int levelFloor = Array.FindIndex(Floor_Rev, f => f.levelId_Rev == levelId);
            // Vertical members move up one floor: a column on Floor_Rev[2]'s level lands in
            // Floor_Rev[3]. One on the top level gives floor > FloorNum_Rev and is dropped, as is
            // any element whose level is not a model floor (levelFloor −1).
            int floor = ifVertical ? levelFloor + 1 : levelFloor;
            if (levelFloor >= 0 && floor <= FloorNum_Rev && IfInModel(e, modelIdList))
            {
                return Floor_Rev[floor];
            }
            return null;
        }

        /// <summary>
        /// 楼层中加入柱(底部点，mm)
        /// </summary>
        private static void AddColumn(CSimFloor_Rev f, FamilyInstance column)
        {
            LocationPoint lp = column.Location as LocationPoint;
            // Point-located columns use their point, slanted ones use their curve's start, and the
            // result is in millimetres.
            XYZ p = (lp != null ? lp.Point : ((LocationCurve)column.Location).Curve.GetEndPoint(0)) * 304.8;
            Add(ref f.Column_Rev, ref f.ColumnNum_Rev, new CSimColumn_Rev { Stx = p.X, Sty = p.Y, Stz = p.Z, ColumnElement = column });
        }

        /// <summary>
        /// 楼层中加入墙(定位线，mm)
        /// </summary>
        private static void AddWall(CSimFloor_Rev f, Wall wall)
        {
            Curve c = ((LocationCurve)wall.Location).Curve;
            Add(ref f.Wall_Rev, ref f.WallNum_Rev, new CSimWall_Rev { StPt = c.GetEndPoint(0) * 304.8, EndPt = c.GetEndPoint(1) * 304.8, WallElement = wall });
        }

        /// <summary>
        /// 加入从1开始编号的数组
        /// </summary>
        private static void Add<T>(ref T[] array, ref int count, T item)
        {
            // Slot 0 stays empty: three adds to an empty array leave count 3 and length 4, since
            // Resize only grows the array to at least count + 1. The array passed in must not be
            // null, because its Length is read.
            count++;
            Array.Resize(ref array, Math.Max(array.Length, count + 1));
            array[count] = item;
        }
    }
}
