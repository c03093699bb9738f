/*
 * A process-wide store of up to 100 integers, addressed by slot. SetValue and GetValue index the
 * static Count array directly, so any key outside 0–99 throws IndexOutOfRangeException.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace MyGlobalValue
{
	    /// <summary>
		/// 除了在Form窗口之间传递值外，适用于保存一些零散的数据，并且这些数据的数量确定(一般首先要确定多少个需要保存的数据)
        /// 对此类进行初始化，相应Count中个更数变量，小于100，详细自行设计
		/// </summary>
		public class GlobalValue
		{
            public static int[] Count = new int[100];
            public GlobalValue()
			{
               
			}
            public static void SetValue(int Key,int Value)
            {
                Count[Key] = Value;
            }
            public static int GetValue(int Key)
            {
                return Count[Key];
            }

		}
}
