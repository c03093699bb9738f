using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MyProjectInfo;

namespace PlaneDe_Rev
{
    /// <summary>
    /// 匹配CAD平面外部事件
    /// </summary>
    public class MatchCADEvent : IExternalEventHandler
    {
        public ExternalCommandData commandData;
        public Document doc;
        /// <summary>
        /// 界面文本框的值(Str1~Str3:匹配图层，Str4:CAD链接文件)
        /// </summary>
        public MatchCADBoxStr boxStr = new MatchCADBoxStr();
        /// <summary>
        /// 当前操作(0:无)
        /// </summary>
        public int OperaType = 0;
        /// <summary>
        /// 最大距离(mm)
        /// </summary>
        public double maxDist = 100;
        /// <summary>
        /// 最大角度(度)
        /// </summary>
        public double maxAng = 5;

        public MatchCADEvent(ExternalCommandData CommandData, Document Doc)
        {
            commandData = CommandData;
            doc = Doc;
        }

        public void Execute(UIApplication app)
        {
            throw new NotImplementedException("issue 6");
        }

        public string GetName()
        {
            return "匹配CAD平面";
        }
    }

    /// <summary>
    /// 匹配CAD平面界面的文本
    /// </summary>
    public class MatchCADBoxStr : CSimNotify
    {
        private string str1, str2, str3, str4;
        public string Str1 { get => str1; set => Set(ref str1, value); }
        public string Str2 { get => str2; set => Set(ref str2, value); }
        public string Str3 { get => str3; set => Set(ref str3, value); }
        public string Str4 { get => str4; set => Set(ref str4, value); }
    }
}
