/*
 * Runs an auto-updater window. The Load handler starts a worker thread that reads the local
 * version from SetUp.ini and gets update XML through PageFetcher. If the server's
 * <update>/<Version> is higher, the worker shows the window and downloads each UPDATEINFO entry.
 * It then starts RunThis.exe and exits the application. The worker changes controls only through
 * Invoke with TextUpdateHandler. It shares CancelRequested with the Cancel button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Xml;
using App.Data;
using App.Utilities;

namespace App
{
    public class UpdaterForm : Form
    {
        private System.Windows.Forms.Label userversion;
        private System.Windows.Forms.Label userversions;
        private System.Windows.Forms.Label serverversion;
        private System.Windows.Forms.Label serverversions;
        private System.Windows.Forms.Label GINFO;
        private System.Windows.Forms.Button UPDATES;
        private System.Windows.Forms.ProgressBar BARS;
        /// <summary>
        /// Enabled at startup with a 50 ms interval, so the progress bar keeps cycling until
        /// exitdown stops it.
        /// </summary>
        private System.Windows.Forms.Timer nowinfo;

        /// <summary>
        /// The components container owns the timer, so disposing it also disposes nowinfo.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The form starts minimized and hidden from the taskbar, so it stays out of view unless
        /// downloads finds a newer version and restores it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdaterForm));
            this.userversion = new System.Windows.Forms.Label();
            this.userversions = new System.Windows.Forms.Label();
            this.serverversion = new System.Windows.Forms.Label();
            this.serverversions = new System.Windows.Forms.Label();
            this.GINFO = new System.Windows.Forms.Label();
            this.UPDATES = new System.Windows.Forms.Button();
            this.BARS = new System.Windows.Forms.ProgressBar();
            this.nowinfo = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // userversion
            // 
            this.userversion.AutoSize = true;
            this.userversion.Location = new System.Drawing.Point(11, 13);
            this.userversion.Name = "userversion";
            this.userversion.Size = new System.Drawing.Size(65, 12);
            this.userversion.TabIndex = 0;
            this.userversion.Text = "当前版本：";
            // 
            // userversions
            // 
            this.userversions.AutoSize = true;
            this.userversions.Location = new System.Drawing.Point(74, 12);
            this.userversions.Name = "userversions";
            this.userversions.Size = new System.Drawing.Size(0, 12);
            this.userversions.TabIndex = 1;
            // 
            // serverversion
            // 
            this.serverversion.AutoSize = true;
            this.serverversion.Location = new System.Drawing.Point(168, 13);
            this.serverversion.Name = "serverversion";
            this.serverversion.Size = new System.Drawing.Size(65, 12);
            this.serverversion.TabIndex = 2;
            this.serverversion.Text = "最新版本：";
            // 
            // serverversions
            // 
            this.serverversions.AutoSize = true;
            this.serverversions.Location = new System.Drawing.Point(240, 13);
            this.serverversions.Name = "serverversions";
            this.serverversions.Size = new System.Drawing.Size(0, 12);
            this.serverversions.TabIndex = 3;
            // 
            // GINFO
            // 
            this.GINFO.AutoSize = true;
            this.GINFO.Location = new System.Drawing.Point(11, 34);
            this.GINFO.Name = "GINFO";
            this.GINFO.Size = new System.Drawing.Size(143, 12);
            this.GINFO.TabIndex = 4;
            this.GINFO.Text = "正在检查系统最新信息...";
            // 
            // UPDATES
            // 
            this.UPDATES.Location = new System.Drawing.Point(242, 54);
            this.UPDATES.Name = "UPDATES";
            this.UPDATES.Size = new System.Drawing.Size(75, 23);
            this.UPDATES.TabIndex = 5;
            this.UPDATES.Text = "取消";
            this.UPDATES.UseVisualStyleBackColor = true;
            this.UPDATES.Click += new System.EventHandler(this.UPDATES_Click);
            // 
            // BARS
            // 
            this.BARS.Location = new System.Drawing.Point(12, 54);
            this.BARS.Name = "BARS";
            this.BARS.Size = new System.Drawing.Size(216, 23);
            this.BARS.TabIndex = 6;
            // 
            // nowinfo
            // 
            this.nowinfo.Enabled = true;
            this.nowinfo.Interval = 50;
            this.nowinfo.Tick += new System.EventHandler(this.nowinfo_Tick);
            // 
            // UpdaterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(332, 93);
            this.Controls.Add(this.BARS);
            this.Controls.Add(this.UPDATES);
            this.Controls.Add(this.GINFO);
            this.Controls.Add(this.serverversions);
            this.Controls.Add(this.serverversion);
            this.Controls.Add(this.userversions);
            this.Controls.Add(this.userversion);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FadminUpdate";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "正在检查系统最新信息...";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.FadminUpdate_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private IContainer components = null;

        /// <summary>
        /// Written on the UI thread and read by the worker only between files, so a file that is
        /// already downloading runs to completion.
        /// </summary>
        public bool CancelRequested = false;

        public UpdaterForm()
        {
            InitializeComponent();
        }

        private void FadminUpdate_Load(object sender, EventArgs e)
        {
            // The update work runs off the UI thread so the form keeps responding. Results come
            // back only through Invoke.
            Thread downloadThread = new Thread(new ThreadStart(downloads));
            downloadThread.Start();
        }
        /// <summary>
        /// 下载程序更新文件
        /// </summary>
        private void downloads()
        {
            // Any exception in this sequence lands in the catch below, which warns and exits
            // without starting RunThis.exe. Examples are an empty or malformed Version value, or
            // update text with no <update> root.
            try
            {
                // If SetUp.ini is missing, IniFile creates it holding only [INFO], so Version
                // reads as "" and new Version("") throws.
                IniFile data = new IniFile(System.Windows.Forms.Application.StartupPath + "\\SetUp.ini");

                string userversion = data.ReadString("INFO", "Version", "");
                // Version compares component by component as numbers, so 1.10 counts as newer than
                // 1.2.
                Version localVersion = new Version(userversion.Trim());//本地文件版本号

                // Labels belong to the UI thread, so the worker calls Invoke, which blocks until
                // the label is set.
                this.Invoke(new TextUpdateHandler(userinfos), new object[] { userversion });

                //获取升级信息
                PageFetcher pageFetcher = new PageFetcher();
                string xmlinfo = pageFetcher.Get("UPDATE");
                XmlHelper xmlHelper = new XmlHelper();
                System.Xml.XmlDocument xml = xmlHelper.LoadXmlDocument(xmlinfo);
                // A parse failure leaves the document empty, so the first SelectSingleNode returns
                // null and the second call throws into the catch. A missing <Version> alone skips
                // straight to exitdown.
                System.Xml.XmlNode serverversion = xml.SelectSingleNode("update").SelectSingleNode("Version");//当前最新版本号 
                if (serverversion != null)
                {
                    this.Invoke(new TextUpdateHandler(serverxmlinfos), new object[] { serverversion.InnerText });

                    //比较版本号
                    if (new Version(serverversion.InnerText.Trim()) > localVersion)
                    {
                        this.Invoke((MethodInvoker)delegate { this.WindowState = FormWindowState.Normal; });//打开窗口并等待下载动作完成

                        this.Invoke(new TextUpdateHandler(infos), new object[] { "有更新文件，正在下载！" });

                        // Each child node needs a storeName attribute (passed as the URL) and a
                        // soucrName attribute (the local relative path). A missing one makes
                        // .Value throw, which aborts the whole run.
                        XmlNodeList updateInfo = xml.SelectSingleNode("update").SelectSingleNode("UPDATEINFO").ChildNodes;

                        bool completed = true;
                        for (int i = 0; (i < updateInfo.Count && CancelRequested == false); i++)
                        {
                            // DownloadFile is called before the && so every file is still tried
                            // after a failure. With the operands swapped, a false completed would
                            // short-circuit and skip the rest.
                            completed = DownloadFile(updateInfo[i].Attributes["storeName"].Value, updateInfo[i].Attributes["soucrName"].Value) && completed;
                        }
                        // The new version is written only when every file succeeded and nothing
                        // was cancelled, so a partial update is retried on the next start.
                        if (completed && CancelRequested == false) data.WriteString("INFO", "Version", serverversion.InnerText);//全部下载完成才保存新版本号
                    }
                }
                // Reached after a successful update, when no newer version exists, or when no
                // <Version> node exists.
                this.Invoke(new TextUpdateHandler(exitdown), new object[] { "" });
            }
            catch
            {
                MessageBox.Show("更新文件出现异常，请尝试重新安装程序！", "程序更新", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.Invoke(new TextUpdateHandler(exitdowns), new object[] { "" });//结束当前程序
            }
        }
        /// <summary>
        /// 启动主程序，结束线程
        /// </summary>
        /// <param name="e"></param>
        private void exitdown(string e)
        {
            // Stops the timer, fills the bar and launches RunThis.exe from the program directory.
            // If the launch throws, the error is shown and the application still exits.
            try
            {
                nowinfo.Enabled = false;
                BARS.Value = 100;
                Process.Start(System.Windows.Forms.Application.StartupPath + "\\RunThis.exe");
                System.Windows.Forms.Application.ExitThread();
                System.Windows.Forms.Application.Exit();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
                System.Windows.Forms.Application.ExitThread();
                System.Windows.Forms.Application.Exit(); 
            }
        }
        /// <summary>
        /// Exits without launching the main program; used after a failed update.
        /// </summary>
        private void exitdowns(string e)
        {
            System.Windows.Forms.Application.ExitThread();
            System.Windows.Forms.Application.Exit();
        }
        private void userinfos(string e)
        {
            userversions.Text = e;
        }
        private void serverxmlinfos(string e)
        {
            serverversions.Text = e;
        }
        private void infos(string e)
        {
            GINFO.Text = e;
        }
        //点击“取消”，停止下载后续文件
        private void UPDATES_Click(object sender, EventArgs e)
        {
            CancelRequested = true;
        }
        /// <summary>
        /// Cycles the bar from 0 to 100 and back to 0. At the 50 ms tick the default range of 0 to
        /// 100 takes about 101 ticks, roughly 5 seconds, per sweep.
        /// </summary>
        private void updateBars(string e)
        {
            if (BARS.Value >= 100)//当滚动条的值大于等于100 滚动条的值为 0
            {
                this.BARS.Value = 0;
            }
            else//当滚动条不大于100 滚动条的值 = 原值加1
            {
                this.BARS.Value = BARS.Value + 1;
            }
        }
        /// <summary>
        /// 每隔50毫秒滚动条走一格
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void nowinfo_Tick(object sender, EventArgs e)
        {
            // A Windows Forms timer raises Tick on the UI thread, so this Invoke runs updateBars
            // at once on that same thread.
            this.Invoke(new TextUpdateHandler(updateBars), new object[] { "1" });
        }
        /// <summary>
        /// 下载、保存升级程序
        /// </summary>
        /// <param name="url"></param>
        /// <param name="fileNamePath"></param>
        public bool DownloadFile(string url, string fileNamePath)
        {
            try
            {
                // Every backslash-separated segment except the last becomes a directory under the
                // program folder, and blank segments are skipped. For example, "lib\\x\a.dll"
                // gives StartupPath\lib\x\a.dll.
                string path = Application.StartupPath;
                string[] paths = fileNamePath.Split('\\');
                for (int i = 0; i < paths.Length - 1; i++)
                {
                    if (paths[i].Trim() != "")
                    {
                        path = path + Path.DirectorySeparatorChar + paths[i].Trim();
                        // Each built path is checked, so a ".." segment that climbs above the
                        // program folder throws. The catch below turns that into false.
                        EnsureUnderStartupPath(path);
                        if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                    }
                }
                path = path + Path.DirectorySeparatorChar + paths[paths.Length-1];
                EnsureUnderStartupPath(path);

                System.Uri httpUrl = new Uri(url);
                HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(httpUrl);
                //设置请求参数
                httpReq.Method = "GET";
                httpReq.ContentType = "";
                HttpWebResponse httpResp = (HttpWebResponse)httpReq.GetResponse();
                //获取远程文件的流
                Stream stream = httpResp.GetResponseStream();
                //创建本地文件写入流
                Stream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);
                // ContentLength is -1 when the server sends no length, and then the loop reads
                // until the stream ends.
                long contentLength = httpResp.ContentLength;
                long pointers = 0;

                while (contentLength < 0 || pointers < contentLength)//当文件没读取完时一直读取，长度未知时读到流结束
                {
                    // One byte is read and written per iteration.
                    byte[] bytes = new byte[1];
                    //从响应流中读取数据
                    int size = stream.Read(bytes, 0, bytes.Length);
                    // A zero-byte read means the stream has ended. The loop stops whether or not
                    // contentLength bytes have arrived.
                    if (size == 0) break;
                    pointers = pointers + size;
                    fileStream.Write(bytes, 0, size);
                }
                stream.Close();
                httpResp.Close();
                fileStream.Close();

                return true;

            }
            catch (Exception err)
            {
                // Every error is shown to the user and reported as false, so downloads records the
                // failure and continues with the next file.
                MessageBox.Show(err.Message);
                return false;
            }
        }
        /// <summary>
        /// 确认目标路径位于程序目录之下
        /// </summary>
        /// <param name="target"></param>
        private static void EnsureUnderStartupPath(string target)
        {
            // GetFullPath resolves "." and ".." first. With StartupPath C:\App, the target
            // "C:\App\..\x" becomes C:\x, fails the prefix test, and throws.
            string basePath = Path.GetFullPath(Application.StartupPath);
            string fullPath = Path.GetFullPath(target);
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Invalid file path: " + target);
            }
        }
        /// <summary>
        /// 线程间交互传值委托
        /// </summary>
        /// <param name="e"></param>
        private delegate void TextUpdateHandler(string e);
    }
}
