/*
 * Runs CAD-matching operations on the active view by handing work to a Revit external event. Each
 * operation button checks that the active view has a level and that no operation is running
 * (OperaType 0). It then stores an operation code, and for some buttons the link path or
 * tolerances, on the MatchCADEvent handler, and raises the event so Revit runs the handler. Three
 * text values are read from matchCAD.dat in the folder given by GetBIMIPath when the window opens
 * and are written back when it closes, so they carry over to the next session.
 */
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using System;
using System.Text;
using MyFunction;
using MyClass;
using MyProjectInfo;

namespace PlaneDe_Rev
{
    /// <summary>
    /// 匹配CAD平面.xaml 的交互逻辑
    /// </summary>
    public partial class PLANE003002_Wpf : Window
    {
        /// <summary>
        /// Every button raises the event created from this handler, and the fields set on the
        /// handler are the way parameters reach it.
        /// </summary>
        private MatchCADEvent MatchCADEvent = null;//赋值 匹配CAD平面外部事件
        private ExternalEvent externalEvent = null;//赋值 匹配CAD平面外部事件

        public Document doc;
        public ExternalCommandData commandData;
        public PLANE003002_Wpf(Document Doc, ExternalCommandData CommandData, Autodesk.Revit.DB.Rectangle Rec)
        {
            InitializeComponent();
            doc = Doc;
            commandData = CommandData;
            MatchCADEvent = new MatchCADEvent(CommandData, Doc);
            externalEvent = ExternalEvent.Create(MatchCADEvent);
            // Str4 starts as the path returned for the active view's CAD link; some buttons later
            // overwrite it from textBox.
            MatchCADEvent.boxStr.Str4 = Function.GetActiveViewCADLinkPath(Doc);
            // Places the window at the top-left corner of the rectangle passed in.
            this.Top = Rec.Top;
            this.Left = Rec.Left;
            try
            {
                //读取 上次保存的文件路径
                string MyFilePath = Function.GetBIMIPath(commandData);
                // The file holds three lines for Str1 to Str3, and a line reading "null" becomes a
                // null field. If the file is missing, the fields keep their defaults, and the
                // empty catch swallows any read error.
                if (System.IO.File.Exists(MyFilePath + "\\matchCAD.dat"))
                {
                    // Window_Closing also writes with Encoding.Default, so the text is read back
                    // with the same code page it was written in.
                    System.IO.StreamReader MyFile = new System.IO.StreamReader(MyFilePath + "\\matchCAD.dat", System.Text.Encoding.Default);
                    MatchCADEvent.boxStr.Str1 = MyFile.ReadLine();
                    MatchCADEvent.boxStr.Str2 = MyFile.ReadLine();
                    MatchCADEvent.boxStr.Str3 = MyFile.ReadLine();
                    if (MatchCADEvent.boxStr.Str1 == "null") MatchCADEvent.boxStr.Str1 = null;
                    if (MatchCADEvent.boxStr.Str2 == "null") MatchCADEvent.boxStr.Str2 = null;
                    if (MatchCADEvent.boxStr.Str3 == "null") MatchCADEvent.boxStr.Str3 = null;
                    MyFile.Close();
                }
            }
            catch { }
            // The boxes are bound after the file is read, so they show the restored values.
            textBox.DataContext = MatchCADEvent.boxStr;
            textBox1.DataContext = MatchCADEvent.boxStr;
            textBox2.DataContext = MatchCADEvent.boxStr;
            textBox3.DataContext = MatchCADEvent.boxStr;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //保存匹配CAD平面界面的值用于下次打开时使用
            string MyFilePath = Function.GetBIMIPath(commandData);
            // File.Create replaces any earlier file. Each of the three boxes becomes one line,
            // with "null" written for empty text. The last line has no line ending, which matches
            // the three ReadLine calls in the constructor.
            System.IO.FileStream MyFile = System.IO.File.Create(MyFilePath + "\\matchCAD.dat"); //创建文本并打开
            System.IO.StreamWriter MS = new System.IO.StreamWriter(MyFile, System.Text.Encoding.Default);//打开文本并创建流
            if (textBox1.Text != null && textBox1.Text != "")
            {
                MS.Write(textBox1.Text + "\r\n");
            }
            else
            {
                MS.Write("null" + "\r\n");
            }
            if (textBox2.Text != null && textBox2.Text != "")
            {
                MS.Write(textBox2.Text + "\r\n");
            }
            else
            {
                MS.Write("null" + "\r\n");
            }
            if (textBox3.Text != null && textBox3.Text != "")
            {
                MS.Write(textBox3.Text);
            }
            else
            {
                MS.Write("null");
            }
            MS.Close();
            MyFile.Close();
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Browsing is allowed only while no operation is running; a chosen .dwg path is put
            // into textBox.
            if (MatchCADEvent.OperaType == 0)
            {
                var FileDig = new System.Windows.Forms.OpenFileDialog //打开文件
                {
                    Title = "确定链接文件路径",
                    Filter = "dwg文件|*.dwg",
                    FileName = "请选择链接文件！",
                };
                if (FileDig.ShowDialog().ToString() == "OK")
                {
                    textBox.Text = FileDig.FileName;
                }
            }
            else
            {
                MessageBox.Show("在切换操作之前请先按Esc退出当前操作！");
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // GenLevel is null when the active view has no associated level, so every operation is
            // refused in such views.
            if (doc.ActiveView.GenLevel != null)
            {
                // OperaType 0 marks the handler as idle. Any other value blocks every button here,
                // which then only shows the message to press Esc first. Each button writes its own
                // code, here 3, before Raise, and the handler reads it when Revit calls it.
                if (MatchCADEvent.OperaType == 0)
                {
                    MatchCADEvent.OperaType = 3;
                    externalEvent.Raise();
                }
                else
                {
                    MessageBox.Show("在切换操作之前请先按Esc退出当前操作！");
                }
            }
            else
            {
                MessageBox.Show("当前视图未激活(或不是可用视图)，请在平面视图中央点击以激活当前视图！");
            }
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            if (doc.ActiveView.GenLevel != null)
            {
                if (MatchCADEvent.OperaType == 0)
                {
                    MatchCADEvent.OperaType = 4;
                    externalEvent.Raise();
                }
                else
                {
                    MessageBox.Show("在切换操作之前请先按Esc退出当前操作！");
                }
            }
            else
            {
                MessageBox.Show("当前视图未激活(或不是可用视图)，请在平面视图中央点击以激活当前视图！");
            }
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            if (doc.ActiveView.GenLevel != null)
            {
                if (MatchCADEvent.OperaType == 0)
                {
                    MatchCADEvent.OperaType = 5;
                    externalEvent.Raise();
                }
                else
                {
                    MessageBox.Show("在切换操作之前请先按Esc退出当前操作！");
                }
            }
            else
            {
                MessageBox.Show("当前视图未激活(或不是可用视图)，请在平面视图中央点击以激活当前视图！");
            }
        }

        private void button4_Click(object sender, RoutedEventArgs e)
        {
            if (doc.ActiveView.GenLevel != null)
            {
                if (MatchCADEvent.OperaType == 0)
                {
                    MatchCADEvent.OperaType = 1;
                    // The link path is copied from textBox into Str4 before raising, so the
                    // handler uses the path shown now rather than the one found at startup.
                    MatchCADEvent.boxStr.Str4 = textBox.Text;
                    externalEvent.Raise();
                }
                else
                {
                    MessageBox.Show("在切换操作之前请先按Esc退出当前操作！");
                }
            }
            else
            {
                MessageBox.Show("当前视图未激活(或不是可用视图)，请在平面视图中央点击以激活当前视图！");
            }
        }

        private void button6_Click(object sender, RoutedEventArgs e)
        {
            if (doc.ActiveView.GenLevel != null)
            {
                if (MatchCADEvent.OperaType == 0)
                {
                    MatchCADEvent.OperaType = 2;
                    MatchCADEvent.boxStr.Str4 = textBox.Text;
                    externalEvent.Raise();
                }
                else
                {
                    MessageBox.Show("在切换操作之前请先按Esc退出当前操作！");
                }
            }
            else
            {
                MessageBox.Show("当前视图未激活(或不是可用视图)，请在平面视图中央点击以激活当前视图！");
            }
        }

        private void button7_Click(object sender, RoutedEventArgs e)
        {
            if (doc.ActiveView.GenLevel != null)
            {
                if (MatchCADEvent.OperaType == 0)
                {
                    MatchCADEvent.OperaType = 6;
                    externalEvent.Raise();
                }
                else
                {
                    MessageBox.Show("在切换操作之前请先按Esc退出当前操作！");
                }
            }
            else
            {
                MessageBox.Show("当前视图未激活(或不是可用视图)，请在平面视图中央点击以激活当前视图！");
            }
        }

        private void button5_Click(object sender, RoutedEventArgs e)
        {
            if (doc.ActiveView.GenLevel != null)
            {
                if (MatchCADEvent.OperaType == 0)
                {
                    try
                    {
                        MatchCADEvent.maxDist = Convert.ToDouble(textBox4.Text);
                        MatchCADEvent.maxAng = Convert.ToDouble(textBox5.Text);
                    }
                    catch
                    {
                        MessageBox.Show("请输入正确的距离及角度！");
                        return;
                    }
                    // Code 7 also takes the link path from textBox, as codes 1 and 2 do.
                    MatchCADEvent.OperaType = 7;
                    MatchCADEvent.boxStr.Str4 = textBox.Text;
                    externalEvent.Raise();
                }
                else
                {
                    MessageBox.Show("在切换操作之前请先按Esc退出当前操作！");
                }
            }
            else
            {
                MessageBox.Show("当前视图未激活(或不是可用视图)，请在平面视图中央点击以激活当前视图！");
            }
        }
    }
}
