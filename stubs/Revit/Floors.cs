// Stand-in for Autodesk Revit's API: a floor made from its boundary, with the boundary's sketch lines
// (model lines owned by the floor: deleted with it, and brought back when the deletion is rolled back).
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> curves = new List<Curve>();
        public static CurveLoop Create(IList<Curve> curves)
        {
            CurveLoop loop = new CurveLoop();
            loop.curves.AddRange(curves);
            return loop;
        }
        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class Floor
    {
        private const StorageType E = StorageType.ElementId, I = StorageType.Integer, D = StorageType.Double, S = StorageType.String;
        // A model line's parameters in Revit (12), then those a boundary sketch line adds.
        private static readonly (string, StorageType)[] SketchLineParameters =
        {
            ("类别", E), ("族", E), ("类型", E), ("族与类型", E), ("设计选项", E), ("工作集", I), ("编辑者", S), ("工作平面", S),
            ("线样式", E), ("长度", D), ("创建的阶段", E), ("拆除的阶段", E),
            ("定义坡度", I), ("坡度", D), ("相对基准的偏移", D), ("延伸到墙中(至核心层)", I),
        };

        public static Floor Create(Document document, IList<CurveLoop> profile, ElementId floorTypeId, ElementId levelId)
        {
            document.RequireTransaction();
            Floor floor = document.AddElement(new Floor { TypeId = floorTypeId, LevelId = levelId });
            floor.InitName(document.GetElement(floorTypeId).Name);
            foreach (CurveLoop loop in profile)
            {
                foreach (Curve curve in loop)
                {
                    ModelCurve line = document.AddElement(curve is Line ? new ModelLine { OwnerId = floor.Id } : new ModelCurve { OwnerId = floor.Id });
                    foreach (var p in SketchLineParameters) line.AddParameter(p.Item1, p.Item2);
                    line.Location = new LocationCurve(curve);
                }
            }
            return floor;
        }
    }
}
