using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

using System.Windows;
using System.Windows.Controls;


namespace PlaneDe_Rev
{
    /// <summary>
    /// Interaction logic for PLANE001001sub003_Wpf.xaml
    /// </summary>
    public partial class PLANE001001sub003_Wpf : Window
    {
        public ExternalCommandData commandData = null;
        public MyProjectInfo.PLANE001001 plane_001001 = new MyProjectInfo.PLANE001001();
        /// <summary>
        /// When true, the saved .rvt is added to the upload. It is set from the check box before
        /// the worker thread starts.
        /// </summary>
        public bool ifRevit = false;
        public PLANE001001sub003_Wpf(ExternalCommandData CommandData, MyProjectInfo.PLANE001001 PLANE_001001)
        {
            InitializeComponent();

            
            commandData = CommandData;
            plane_001001 = PLANE_001001;
            dataGrid.DataContext = plane_001001.ModelRelate;
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// PKPM and YJK models are folders, while other types are single files, so their containing
        /// folder is used. For example, "D:\m\a.ifc" gives "D:\m".
        /// </summary>
        private static string ModelDir(MyProjectInfo.CSimModelRelateInfo m)
        {
            //PKPM、YJK为模型文件夹，其余为模型文件
            return m.ModelType == "PKPM" || m.ModelType == "YJK" ? m.ModelPath : Path.GetDirectoryName(m.ModelPath);
        }
        /// <summary>
        /// Runs on a worker thread, so every UI update goes through the Set* methods, which marshal
        /// to the dispatcher. Any failure stops the remaining files and shows its message.
        /// </summary>
        private void ThreadUpModelData()
        {
            // The target folder is the base address from UpServer.dat with trailing slashes
            // removed, plus the escaped project name, "_" and a 14-digit local timestamp. Each
            // upload therefore goes to a new folder.
            try
            {
                //上传服务器地址(UpServer.dat)，每次上传一个文件夹
                string url = File.ReadAllText(Path.Combine(MyFunction.Function.GetBIMIPath(commandData), "UpServer.dat"), Encoding.Default).Trim().TrimEnd('/')
                    + "/" + Uri.EscapeDataString(plane_001001.RevitProName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss")) + "/";
                //本地文件及服务器上的相对路径
                List<string[]> files = new List<string[]>();
                for (int i = 0; i < plane_001001.ModelRelate.Count; i++)
                {
                    if (plane_001001.ModelRelate[i].IfActiv)
                    {
                        // Only the top-level files of each active model's folder are sent, under
                        // "ID<ModelId>/". This includes the errorforTORBELOR.txt written by
                        // button_Click.
                        foreach (string f in Directory.GetFiles(ModelDir(plane_001001.ModelRelate[i])))
                        {
                            files.Add(new[] { f, "ID" + plane_001001.ModelRelate[i].ModelId + "/" + Uri.EscapeDataString(Path.GetFileName(f)) });
                        }
                    }
                }
                if (ifRevit)
                {
                    string rvt = Path.Combine(plane_001001.RevitModelPath, plane_001001.RevitProName + ".rvt");
                    // The .rvt goes at the root of the upload folder, beside the ID folders.
                    files.Add(new[] { rvt, Uri.EscapeDataString(Path.GetFileName(rvt)) });
                }

                // total is the byte sum of every file, so the size, percentage and bar cover the
                // whole upload, not just the current file.
                double total = 0, done = 0;
                foreach (string[] f in files)
                {
                    total += new FileInfo(f[0]).Length;
                }
                DateTime start = DateTime.Now;
                byte[] buf = new byte[65536];
                for (int k = 0; k < files.Count; k++)
                {
                    SettextBlock2("正在上传(" + (k + 1) + "/" + files.Count + ")：" + Path.GetFileName(files[k][0]));
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url + files[k][1]);
                    req.Method = "PUT";
                    // With buffering off, the body streams from disk in 64 KB chunks instead of
                    // being held in memory. ContentLength must be set before GetRequestStream for
                    // that to work.
                    req.AllowWriteStreamBuffering = false;
                    // ReadWrite sharing allows reading files that another process still holds open
                    // for writing.
                    using (FileStream fs = new FileStream(files[k][0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        req.ContentLength = fs.Length;
                        using (Stream rs = req.GetRequestStream())
                        {
                            int n;
                            while ((n = fs.Read(buf, 0, buf.Length)) > 0)
                            {
                                rs.Write(buf, 0, n);
                                done += n;
                                // Average rate since the start. The 0.001 s floor avoids dividing
                                // by zero on the first chunk; 5 MB after 2 s shows "2.50MB/s".
                                double v = done / Math.Max((DateTime.Now - start).TotalSeconds, 0.001);
                                SetprogressBar(total, done, v >= 1024 * 1024 ? (v / 1024 / 1024).ToString("f2") + "MB/s" : (v / 1024).ToString("f1") + "KB/s");
                            }
                        }
                    }
                    //服务器回答OK
                    using (StreamReader sr = new StreamReader(req.GetResponse().GetResponseStream()))
                    {
                        string answer = sr.ReadToEnd();
                        // Any body other than exactly "OK" counts as a failure, and no later file
                        // is sent.
                        if (answer != "OK")
                        {
                            throw new WebException(answer);
                        }
                    }
                }
                SettextBlock("模型上传完成，感谢您的反馈！");
                SettextBlock2("共上传" + files.Count + "个文件");
            }
            catch (Exception ex)
            {
                SettextBlock("模型上传失败：" + ex.Message);
            }
        }

        private void SettextBlock(string str)
        {


            // Invoke is synchronous, so the worker waits until the text is set.
            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                {
                    this.Dispatcher.Invoke(new SettextBlockHandle(SettextBlock), str);
                    return;
                }
            }
            else
            {
                this.textBlock1.Text = str;
            }
        }
        private void SettextBlock2(string str)
        {


            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                {
                    this.Dispatcher.Invoke(new SettextBlockHandle(SettextBlock2), str);
                    return;
                }
            }
            else
            {
                this.textBlock3.Text = str;
            }
        }

        private void SetprogressBar(double proMax, double proValue, string speed = null)
        {

            if (this.Dispatcher.Thread != Thread.CurrentThread)
            {
                this.Dispatcher.Invoke(new SetprogressBarHandle(SetprogressBar), proMax, proValue, speed);
                return;
            }
            else
            {
                string totalText = null;
                string doneText = null;

                // Sizes of 1048576 bytes or more show in MB with two decimals, and smaller ones in
                // KB with one decimal. For example, 524288 bytes shows "512.0KB".
                if (proMax / 1024 / 1024 >= 1)
                {
                    totalText = (proMax / 1024 / 1024).ToString("f2") + "MB";
                }
                else
                {
                    totalText = (proMax / 1024).ToString("f1") + "KB";
                }

                if (proValue / 1024 / 1024 >= 1)
                {
                    doneText = (proValue / 1024 / 1024).ToString("f2") + "MB";
                }
                else
                {
                    doneText = (proValue / 1024).ToString("f1") + "KB";
                }

                // Only reached after a chunk has been written, so proMax is above zero here.
                this.textBlock1.Text = "当前传输文件大小：" + totalText + ",已完成:" + doneText + ",进度：" + (100 * proValue / proMax).ToString("f0") + "%,速率：" + speed + "......";
                this.progressBar.Value = 100 * proValue / proMax;

            }
        }
        delegate void SettextBlockHandle(string str);
        delegate void SetprogressBarHandle(double proMax, double proValue, string speed = null);
        /// <summary>
        /// Saves the model, writes a description file per active model, then starts the upload.
        /// Revit API calls stay on this UI thread.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            ifRevit = checkBox.IsChecked.Value;


            if (ifRevit)
            {
                textBlock1.Text = "正在保存当前Revit模型......";
                UIDocument _uidoc = commandData.Application.ActiveUIDocument;
                Document _doc = _uidoc.Document;

                // Saving first makes the uploaded .rvt match the open model.
                _doc.Save();



            }

            for (int i = 0; i < plane_001001.ModelRelate.Count; i++)
            {
                if (plane_001001.ModelRelate[i].IfActiv)
                {

                    this.textBlock1.Text = ("创建错误情况描述清单......");

                    // File.Create overwrites any earlier description file. It is written before
                    // the thread lists the files, so it is included in the upload.
                    System.IO.FileStream fs1 = System.IO.File.Create(Path.Combine(ModelDir(plane_001001.ModelRelate[i]), "errorforTORBELOR.txt"));
                    System.IO.StreamWriter sw1 = new System.IO.StreamWriter(fs1, System.Text.Encoding.Default);
                    sw1.Write("联系方式:" + textBox1.Text + "\r\n");
                    sw1.Write("模型路径: " + plane_001001.ModelRelate[i].ModelPath + "\r\n");
                    sw1.Write("模型类型: " + plane_001001.ModelRelate[i].ModelType + "\r\n");
                    sw1.Write("错误情况描述:\r\n" + textBox.Text + "\r\n");
                    sw1.Close();
                    fs1.Close();
                }
            }




            // New threads are foreground by default, so the upload keeps running after this window
            // closes.
            Thread oThread = new Thread(new ThreadStart(ThreadUpModelData));
            oThread.Name = "子线程";
            oThread.Start();




        }
    }
}
