// Stand-in for TORBELOR's EasyBIM module (EBimToRevit), outside this repository: the EasyBIM reader is not
// here (NotSupportedException); Function2.ifmodelexist reads the document.
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MyDataInterface;
using MyProjectInfo;
using MyWindows;

namespace EBimToRevit
{
    public class EbToRvt
    {
        /// <summary>
        /// 由EasyBIM模型创建Revit模型
        /// </summary>
        public void Execute(ExternalCommandData commandData, Document doc, TheWindows winPro, string modelPath, PLANE001001 plane001001, PLANE002001 plane002001, UIDocument uidoc)
        {
            throw Engine.Missing("EasyBIM");
        }

        /// <summary>
        /// 由EasyBIM模型更新Revit模型
        /// </summary>
        public void Renew(ExternalCommandData commandData, Document doc, TheWindows winPro, string modelPath, PLANE001001 plane001001, PLANE002001 plane002001, UIDocument uidoc)
        {
            throw Engine.Missing("EasyBIM");
        }
    }

    public static class Function2
    {
        /// <summary>
        /// 文档中是否已有由计算模型创建的模型
        /// </summary>
        public static bool ifmodelexist(Document doc)
        {
            //有标高带模型ID集即已由计算模型创建
            return CSimProject_Rev.GetModelLevels(doc).Count > 0;
        }
    }
}
