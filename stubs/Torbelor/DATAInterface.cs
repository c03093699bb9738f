// Stand-in for TORBELOR's licence server and calculation-data interface (MyDataInterface, CalFunction),
// modules outside this repository. The licence server always refuses (10001); what needs the calculation
// engine throws NotSupportedException (Engine.Missing).
using System;
using System.Runtime.CompilerServices;
using MyProjectInfo;

namespace MyDataInterface
{
    /// <summary>
    /// 计算软件
    /// </summary>
    public enum CalSoft { PKPM, YJK, SIM, ETABS }

    /// <summary>
    /// 计算数据类型
    /// </summary>
    public enum CalInf { PM1, PM2 }

    public static class DATAInterface
    {
        /// <summary>
        /// 校验授权并整理计算模型数据(>10000:授权无效)
        /// </summary>
        public static int Main(CSimModelRelateInfo modelRelate, string proPath, string softPath)
        {
            return Refused;
        }

        /// <summary>
        /// 校验YJK模型及授权(>10000:授权无效)
        /// </summary>
        public static int CheckYjk(CSimModelRelateInfo modelRelate)
        {
            return Refused;
        }

        /// <summary>
        /// 计算模型的楼层数
        /// </summary>
        public static int GetFloorNum(CSimModelRelateInfo modelRelate)
        {
            throw Engine.Missing();
        }

        //授权服务器不在此处：一律拒绝
        private const int Refused = 10001;
    }

    /// <summary>
    /// 计算模型引擎不在此处
    /// </summary>
    internal static class Engine
    {
        internal static NotSupportedException Missing([CallerMemberName] string member = null)
        {
            return new NotSupportedException("计算模型引擎(TORBELOR)不在此处：" + member);
        }
    }
}

namespace CalFunction
{
    using MyDataInterface;

    public static class CFunc
    {
        /// <summary>
        /// 由计算模型生成SIM数据文件
        /// </summary>
        public static void CreatSIMFile(string modelPath, string proPath, CalSoft soft, CalInf inf)
        {
            throw Engine.Missing();
        }
    }
}
