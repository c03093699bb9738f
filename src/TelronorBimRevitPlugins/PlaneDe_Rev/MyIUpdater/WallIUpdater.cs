/*
 * Keeps related family instances in step when watched instances change, by reading sizes off each
 * changed instance and writing them onto its partners. Execute picks one of two paths from the
 * changed instance's Name: a detail edge-component instance pushes B1, B2, H1 and H2 to two loft
 * instances whose element ids it holds in integer parameters, while a plan instance pushes its
 * sizes to every detail edge-component instance whose edge-component number equals its own number.
 * The other methods hand Revit a fixed identity, priority and descriptive strings for the updater.
 */
using System;
using Autodesk.Revit.DB;
using System.Windows.Forms;
using Autodesk.Revit.UI;

namespace MyIUpdater
{
    public class WallIUpdater : IUpdater
    {
        /// <summary>
        /// Built once in the constructor and handed back unchanged by GetUpdaterId.
        /// </summary>
        UpdaterId m_updaterId = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id">应用程序 ID</param>
        public WallIUpdater(AddInId id)
        {
            // Revit ties registration and triggers to this UpdaterId, so the GUID must stay
            // constant for the updater to be recognised as the same one.
            m_updaterId = new UpdaterId(id, new Guid("97549CE9-7BF5-4362-9624-D1F2A44F12FD"));
        }

        /// <summary>
        /// 此更新程序监视的元素被修改时调用此方法。
        /// </summary>
        /// <param name="data">Class containing references to document and ID information related to document changes</param>
        public void Execute(UpdaterData data)
        {
            // Revit calls Execute inside the transaction that caused the change, so the Set calls
            // below become part of that change.
            Document doc = data.GetDocument();

            // These locals are declared outside the loop, so their values carry over between
            // modified elements in one call. An element lacking a parameter keeps the previous
            // element's value, or 0 and null for the first element.
            int id1 = 0;
            int id2 = 0;

            double B1 = 0;
            double B2 = 0;
            double H1 = 0;
            double H2 = 0;
            int B1bk = 0;
            int H1bk = 0;
            string EdgeCode = null;
            // Only modified ids are visited here. Added or deleted elements are not read.
            foreach (ElementId id in data.GetModifiedElementIds())
            {
                FamilyInstance modified = doc.GetElement(id) as FamilyInstance;
                // The match is an exact comparison on the instance's Name, not on a parameter
                // value.
                if (modified.Name == "L字形_详图_边缘构件")
                {
                    // Each parameter is checked against every name in turn, so a repeated name
                    // ends with the last value read.
                    foreach (Parameter ii in modified.Parameters)
                    {
                        if (ii.Definition.Name == "L字形_详图_放样1Id")
                        {
                            // The two id parameters hold raw integer element ids that are turned
                            // back into ElementId below to find the two loft instances.
                            id1 = ii.AsInteger();
                        }
                        if (ii.Definition.Name == "L字形_详图_放样2Id")
                        {
                            id2 = ii.AsInteger();
                        }
                        if (ii.Definition.Name == "B1")
                        {
                            B1 = ii.AsDouble();
                        }
                        if (ii.Definition.Name == "B2")
                        {
                            B2 = ii.AsDouble();
                        }
                        if (ii.Definition.Name == "H1")
                        {
                            H1 = ii.AsDouble();
                        }
                        if (ii.Definition.Name == "H2")
                        {
                            H2 = ii.AsDouble();
                        }
                        if (ii.Definition.Name == "B端剖断线可见")
                        {
                            B1bk = ii.AsInteger();
                        }
                        if (ii.Definition.Name == "H端剖断线可见")
                        {
                            H1bk = ii.AsInteger();
                        }
                    }
                    // 将放样1 形状同步
                    FamilyInstance Solid1 = doc.GetElement(new ElementId(id1)) as FamilyInstance;
                    // The first loft instance receives only the four sizes, not the two
                    // section-break visibility flags.
                    foreach (Parameter ii in Solid1.Parameters)
                    {
                        if (ii.Definition.Name == "B1")
                        {
                            ii.Set(B1);
                        }
                        if (ii.Definition.Name == "B2")
                        {
                            ii.Set(B2);
                        }
                        if (ii.Definition.Name == "H1")
                        {
                            ii.Set(H1);
                        }
                        if (ii.Definition.Name == "H2")
                        {
                            ii.Set(H2);
                        }
                      
                    }
                    // 将放样2 形状同步
                    FamilyInstance Solid2 = doc.GetElement(new ElementId(id2)) as FamilyInstance;
                    // The second loft instance receives the four sizes and also the B-end and
                    // H-end section-break visibility flags, written as integers.
                    foreach (Parameter ii in Solid2.Parameters)
                    {
                        if (ii.Definition.Name == "B1")
                        {
                           ii.Set(B1);
                        }
                        if (ii.Definition.Name == "B2")
                        {
                            ii.Set(B2);
                        }
                        if (ii.Definition.Name == "H1")
                        {
                            ii.Set(H1);
                        }
                        if (ii.Definition.Name == "H2")
                        {
                            ii.Set(H2);
                        }
                        if (ii.Definition.Name == "B端剖断线可见")
                        {
                            ii.Set(B1bk);
                        }
                        if (ii.Definition.Name == "H端剖断线可见")
                        {
                            ii.Set(H1bk);
                        }
                    }
                }

                // This is a separate if, not else if, so both branches are checked for every
                // element.
                if (modified.Name == "L字形_平面")
                {

                    foreach (Parameter ii in modified.Parameters)
                    {
                        if (ii.Definition.Name == "编号")
                        {
                            // EdgeCode is the key that links this plan instance to its detail
                            // instances in the search below.
                            EdgeCode = ii.AsString();
                        }
                        if (ii.Definition.Name == "B1")
                        {
                            B1 = ii.AsDouble();
                        }
                        if (ii.Definition.Name == "B2")
                        {
                            B2 = ii.AsDouble();
                        }
                        if (ii.Definition.Name == "H1")
                        {
                            H1 = ii.AsDouble();
                        }
                        if (ii.Definition.Name == "H2")
                        {
                            H2 = ii.AsDouble();
                        }
                    }

                    // 寻找具体截面


                   
                    var collector = new FilteredElementCollector(doc);
                    // The collector visits every FamilyInstance in the document, so the work grows
                    // with model size before the number and name tests narrow it down.
                    ElementClassFilter famFilter1 = new ElementClassFilter(typeof(FamilyInstance));// 按族类型名称
                    collector.WherePasses(famFilter1);
                    foreach (Element elem in collector)
                    {
                        // Reset for each element, so an instance without the edge-component number
                        // parameter compares as null rather than reusing the previous match.
                        string SecName = null;
                        FamilyInstance section = elem as FamilyInstance;
                        foreach (Parameter ii in section.Parameters)
                        {
                            if (ii.Definition.Name == "边缘构件编号")
                            {
                                SecName = ii.AsString();
                            }

                        }
                        // String == compares by value and treats two nulls as equal. For example,
                        // a plan instance numbered X updates every detail edge-component instance
                        // whose edge number is also X.
                        if (SecName == EdgeCode && section.Name == "L字形_详图_边缘构件")
                        {
                            foreach (Parameter ii in section.Parameters)
                            {

                                if (ii.Definition.Name == "B1")
                                {
                                    ii.Set(B1);
                                }
                                if (ii.Definition.Name == "B2")
                                {
                                    ii.Set(B2);
                                }
                                if (ii.Definition.Name == "H1")
                                {
                                    ii.Set(H1);
                                }
                                if (ii.Definition.Name == "H2")
                                {
                                    ii.Set(H2);
                                }
                            }
                        }
                    }
                }


            }
        }

        /// <summary>
        /// 返回此更新程序的附加信息字符串。
        /// </summary>
        public string GetAdditionalInformation()
        {
            // Returned to Revit as the updater's descriptive text.
            return "Wall type updater example: updates all newly created walls to a special wall type.";
        }

        /// <summary>
        /// 指明此更新程序的执行顺序。
        /// </summary>
        public ChangePriority GetChangePriority()
        {
            // The priority group decides where this updater runs relative to other updaters
            // triggered by the same change.
            return ChangePriority.FloorsRoofsStructuralWalls;
        }

        /// <summary>
        /// 返回此更新程序的 UpdaterId。
        /// </summary>
        public UpdaterId GetUpdaterId()
        {
            // Returns the same instance built in the constructor, so the id stays stable for the
            // updater's lifetime.
            return m_updaterId;
        }

        /// <summary>
        /// 返回每次调用 Execute() 方法时写入 Autodesk Revit 日志（废弃）文件的字符串。
        /// </summary>
        public String GetUpdaterName()
        {
            // The name Revit uses for this updater.
            return "Wall Type Updater";
        }
    }
}
