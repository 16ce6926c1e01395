/*
 * Runs a Windows Forms front end for a separate flashing program: it copies dll\isp.dll to
 * dll\isp.exe, starts it hidden with this window's handle, and exchanges '|'-separated text
 * commands with it through WM_COPYDATA. Choosing a serial port or firmware file rewrites
 * dll\isp.config and then restarts the flasher so it reads the new settings. Choosing a .bin, .dcf
 * or .ecf file also writes a conversion script to prd.dll, which the Change button renames to
 * prd.bat and runs through cmd.exe. Replies from the flasher arrive in DefWndProc and
 * GetMessageDL, which update the status label and the static progress fields that a 100 ms timer
 * animates. The static downloader_flag blocks most buttons from StartDownload until the flasher
 * reports a device change, an error or completion.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace DownloaderUI
{
    public partial class FormDownloaderUI : Form
    {
        //2024-03-26
        private bool dcf_file_en=true;
        /// <summary>
        /// These three flags record the kind of the last chosen file. button1_Click clears all of
        /// them before classifying a new file, and prd_file or upd_file then skip the setting-file
        /// and conversion steps elsewhere.
        /// </summary>
        private bool prd_file = true;
        private bool upd_file = false;
        private bool ecf_file = false;
        /// <summary>
        /// The path is relative to the current directory, so it and every other relative path here
        /// depend on the program being started from its own folder.
        /// </summary>
        string CfgFileName = @"./dll/isp.config";

        /// <summary>
        /// Set by FormDownloaderUI_Load. dstExeFileName is the launched copy, which
        /// FormDownloaderUI_Close deletes after killing the process.
        /// </summary>
        string srcExeFileName = "";
        string dstExeFileName = "";

        /// <summary>
        /// Holds the conversion script. button1_Click writes it under this relative name, and
        /// btnPrd_Click later replaces it with an absolute path in the same current directory.
        /// </summary>
        string srcBatFileName = "prd.dll";
        string dstBatFileName = "";

        string BinFileName;
        string DcfFileName;
        string SettingFileName;
        string PrdFileName;
        string UpdFileName;
        string CdpFileName;
        string EcfFileName;

        /// <summary>
        /// Set from the chosen file. The timer reads its Length only while bar_start is true, and
        /// that flag is raised only by a DownSta message.
        /// </summary>
        FileInfo fileInfo;
        /// <summary>
        /// True from a sent StartDownload until DevChange with a positive value, an error state or
        /// completion clears it. While true, most handlers return at once.
        /// </summary>
        private static bool downloader_flag = false;
        /// <summary>
        /// These statics are written by GetMessageDL on the UI thread and read and written by
        /// OnTimedEvent on a timer thread. bar_val runs from 0 to 10000, which matches
        /// progBar.Maximum.
        /// </summary>
        private static bool bar_done = false;
        private static bool bar_start = false;
        private static int bar_val = 0;
        /// <summary>
        /// The running flasher process. hWndDL stays zero until the flasher replies StartOK with
        /// its window handle, and SendMessageDL sends nothing while it is zero.
        /// </summary>
        Process procDownloader = null;
        IntPtr hWndDL = IntPtr.Zero;
        /// <summary>
        /// Sequential layout mirrors the Win32 COPYDATASTRUCT (pointer-sized dwData, 32-bit cbData,
        /// data pointer). lpData is marshalled as an ANSI C string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }
        /// <summary>
        /// Sends the message and waits for it to be handled or for the timeout. It returns zero on
        /// failure or timeout, and the result pointer is passed as null.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessageTimeout(IntPtr hWnd, int wMsg, IntPtr wParam, ref COPYDATASTRUCT lParam, int smto_flags, uint timeout, IntPtr result);
        private const int WM_COPYDATA = 0x004A;
        private const int SMTO_BLOCK = 0x0001;

        //接收消息
        protected override void DefWndProc(ref Message m)
        {
            // Form hands messages it does not handle itself on to DefWndProc, so WM_COPYDATA from
            // the flasher arrives here on the UI thread. Every other message goes to the base
            // handler.
            if (m.Msg == WM_COPYDATA)
            {
                // GetLParam marshals the sender's struct into a managed copy, turning the ANSI
                // lpData into a string before it is parsed.
                COPYDATASTRUCT copyData = (COPYDATASTRUCT)m.GetLParam(typeof(COPYDATASTRUCT));
                GetMessageDL(copyData.lpData);
                copyData.cbData = 0;
                copyData.dwData = IntPtr.Zero;
                copyData.lpData = null;
            }
            else
                base.DefWndProc(ref m);
        }
        //定时器
        private static System.Timers.Timer _timer;
        /// <summary>
        /// Called every 100 ms on a thread-pool thread. The bar is estimated from file size, not
        /// from real progress reported by the flasher.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            if (bar_start)
            {
                int file_len = (int)fileInfo.Length;
                // The file is counted in 50 KiB blocks, at least one. Every 100 ms tick the bar gains
                // a tenth of 10000 divided by that count. A 512000-byte file gives 10 blocks, a step
                // of 100, and about 10 s to reach full; a larger file fills proportionally slower.
                int byte_len = Math.Max(1, file_len / (50 * 0x400));
                int val_len = 10000 / byte_len / 10;
                // Before completion the bar slows to a third of its step above 9000, so a step of
                // 100 becomes 33 and the bar creeps instead of filling before the flasher
                // finishes.
                if (!bar_done & (bar_val > 9000))
                {
                    val_len = val_len / 3;
                }
                // Once completion or an error is reported, the step triples while below 9500, so
                // 100 becomes 300 and the bar catches up quickly.
                if (bar_done & (bar_val < 9500))
                {
                    val_len = val_len * 3;
                }
                // An error sets bar_val to exactly 10000, so the next tick still adds a step,
                // clamps it back to 10000 and clears bar_start, which stops further ticks from
                // changing the bar.
                if (bar_val <= 10000)
                {
                    bar_val += val_len;
                    if (bar_val > 10000)
                    {
                        bar_val = 10000;
                        bar_start = false;
                    }
                }
                // The timer thread never owns the control, so the value is written through Invoke
                // on the UI thread.
                if (progBar.InvokeRequired)
                {
                    progBar.Invoke(new Action(() =>
                    {
                        progBar.Value = bar_val;


                    }));
                }
            }
        }
        /// <summary>
        /// Counts processes with this program's own name. A second copy finds a count above 1,
        /// shows a message and exits with code 1 before any window is built.
        /// </summary>
        public FormDownloaderUI()
        {
            //判断是否已经有一个实例在运行
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                Console.WriteLine("应用程序已运行，请不要打开多个实例。");
                MessageBox.Show("应用程序已运行，请不要打开多个实例", "提示！");
                Environment.Exit(1);
            }

            InitializeComponent();
            //初始化下载端
            procDownloader = null;
            hWndDL = IntPtr.Zero;
            // The delegate lets GetMessageDL queue ReadCodeInfo with BeginInvoke instead of
            // sending a message while it is still handling one.
            dele_ReadCodeInfo = new delegate_ReadCodeInfo(ReadCodeInfo);
            //定时器启动，确保100ms时间
            _timer = new System.Timers.Timer(100);//创建定时器
            // The timer runs for the whole life of the form and is disposed in
            // FormDownloaderUI_FormClosing.
            _timer.Elapsed += OnTimedEvent;
            _timer.Start();
    }
    /// <summary>
    /// Refills the port list from the ports the system reports. It does nothing during a download,
    /// so the selection cannot change mid-transfer.
    /// </summary>
    void GetAvailableSerialPorts()
        {
            if (downloader_flag == true)
            {
                return;
            }
            Console.WriteLine("显示COM");
            string[] devices = System.IO.Ports.SerialPort.GetPortNames();
            comboBox1.Items.Clear();
            foreach (string device in devices)
            {
                comboBox1.Items.Add(device);
            }
        }

        /// <summary>
        /// Called directly with null arguments by FormDownloaderUI_ReStart and btnOpen_Click. If
        /// any process named isp is already running, the program exits rather than starting a
        /// second flasher.
        /// </summary>
        private void FormDownloaderUI_Load(object sender, EventArgs e)
        {
            //判断ISP程序是否在运行，在运行则关闭
            if (Process.GetProcessesByName("isp").Length != 0)
            {
                MessageBox.Show("检测到异常，请退出", "提示！");
                Environment.Exit(1);
            }
            else
            {
                // CurrentDirectory is absolute, so Path.Combine below returns its rooted second
                // argument unchanged, giving <current>/dll/isp.exe.
                var baseDirectory = System.Environment.CurrentDirectory;
                baseDirectory += @"/dll/";
                srcExeFileName = baseDirectory + @"isp.dll";
                dstExeFileName = Path.Combine(Directory.GetCurrentDirectory(), baseDirectory + @"isp.exe");

                // Overwrites any earlier copy. This throws if isp.exe is still locked by a running
                // process, which is why FormDownloaderUI_Close kills it first.
                File.Copy(srcExeFileName, dstExeFileName, true);
                Console.WriteLine("文件已成功复制并更改了后缀！");

                lblStatus.Text = "空闲";
                lblStatus.ForeColor = System.Drawing.Color.Red;
                downloader_flag = false;
                // Clearing the handle makes the next StartOK reply be accepted, since GetMessageDL
                // stores a handle only while this is zero.
                hWndDL = IntPtr.Zero;

                // 创建ProcessStartInfo对象并设置属性
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.UseShellExecute = true;
                startInfo.WorkingDirectory = baseDirectory;
                startInfo.FileName = dstExeFileName;
                startInfo.CreateNoWindow = true;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.Verb = "open";
                // Passes this window's handle as a decimal number so the flasher can send
                // WM_COPYDATA back. It answers with StartOK and its own handle.
                startInfo.Arguments = "BackShowMode " + this.Handle.ToString();

                try
                {
                    // Releases the handle of a process from an earlier start before replacing it.
                    if (procDownloader != null)
                    {
                        procDownloader.Dispose();
                    }
                    procDownloader = Process.Start(startInfo);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "isp", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Environment.Exit(0);
                }
            }
        }
        /// <summary>
        /// Does nothing when no flasher is running. hWndDL is left as it is and is reset by the
        /// next FormDownloaderUI_Load.
        /// </summary>
        private void FormDownloaderUI_Close()
        {
            if (procDownloader != null && !procDownloader.HasExited)
            {
                // 关闭进程
                procDownloader.Kill();
                // Kill returns without waiting for the process to end. The pause lets it exit so
                // the executable file can be deleted.
                Thread.Sleep(1000);

                // 删除文件
                if (File.Exists(dstExeFileName))
                {
                    File.Delete(dstExeFileName);
                }
            }
        }

        private void FormDownloaderUI_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Disposing the timer first stops further ticks from touching the progress bar while
            // the form closes.
            _timer.Dispose();
            FormDownloaderUI_Close();
        }


        /// <summary>
        /// The list is rebuilt each time it opens, so ports plugged in after startup appear.
        /// </summary>
        private void comboBox1_DropDown(object sender, EventArgs e)
        {
            if (downloader_flag == true)
            {
                return;
            }
            Console.WriteLine("下拉");
            GetAvailableSerialPorts();
        }
        /// <summary>
        /// Kills the flasher and starts a fresh one so it rereads isp.config. A failure in the copy
        /// or the start shows a generic error and leaves the button text unchanged.
        /// </summary>
        private void FormDownloaderUI_ReStart()
        {
            FormDownloaderUI_Close();
            try
            {
                // The flasher is started with the config already pointing at DcfFileName, so the
                // temporary copy must exist before the start.
                if (dcf_file_en==false)
                {
                    File.Copy(BinFileName, DcfFileName, true);
                }
                FormDownloaderUI_Load(null, null);
                btnOpen.Text = "已打开";
            }
            catch (Exception)
            {
                MessageBox.Show("错误", "提示！");
            }
        }


        /// <summary>
        /// Writes the chosen port into isp.config. The read stream is opened with
        /// FileShare.ReadWrite, which lets File.WriteAllText replace the file while the reader is
        /// still open.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (downloader_flag == true)
            {
                return;
            }
            Console.WriteLine("下拉选择");
            Console.WriteLine(comboBox1.Text);
            try
            {
                // 使用StreamReader逐行读取配置文件，修改串口的key
                using (StreamReader sr = new StreamReader(new FileStream(CfgFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8))
                {
                    StringBuilder sb = new StringBuilder();
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        // This test comes first because a COMEnable line also contains "COM" and
                        // must be kept unchanged.
                        if (line != null && line.Contains("COMEnable"))
                        {
                            sb.Append(line).Append("\n");
                        }
                        else if (line != null && line.Contains("COM"))
                        {
                            // With no comma in the line, [^,]* runs to the end of the line, so
                            // <add key="COM3" value="True" /> becomes <add key="COM5" value="True"
                            // /> when COM5 is selected.
                            string pattern = "key=([^,]*),?";
                            string replacement = "key=\"" + comboBox1.Text + "\" value=\"True\" />";
                            line = System.Text.RegularExpressions.Regex.Replace(line, pattern, replacement);
                            Console.WriteLine(line);
                            sb.AppendLine(line);
                        }
                        else
                        {
                            sb.Append(line).Append("\n");
                        }
                    }
                    // 将修改后的内容写回文件
                    File.WriteAllText(CfgFileName, sb.ToString());
                }

                Console.WriteLine("已经成功修改了文件内容！");
            }
            catch (Exception ex)
            {
                Console.WriteLine("发生错误：" + ex.Message);
            }
            // Restarts only once a file has been chosen. Before that the new port takes effect at
            // the next open.
            if (textBox1.Text != "")
            {
                FormDownloaderUI_ReStart();
            }
        }

        //2024-03-26 根据后缀名判断是否是bin文件
        private static bool IsBinFile(string filePath)
        {
            // The extension is compared case-insensitively, so app.BIN matches. A path with no
            // extension gives an empty extension and matches none of these checks.
            return string.Equals(Path.GetExtension(filePath), ".bin", StringComparison.OrdinalIgnoreCase);
        }
        private static bool IsDcfFile(string filePath)
        {
            return string.Equals(Path.GetExtension(filePath), ".dcf", StringComparison.OrdinalIgnoreCase);
        }
        private static bool IsPrdFile(string filePath)
        {
            return string.Equals(Path.GetExtension(filePath), ".prd", StringComparison.OrdinalIgnoreCase);
        }
        private static bool IsEcfFile(string filePath)
        {
            return string.Equals(Path.GetExtension(filePath), ".ecf", StringComparison.OrdinalIgnoreCase);
        }
        private static bool IsUpdFile(string filePath)
        {
            return string.Equals(Path.GetExtension(filePath), ".upd", StringComparison.OrdinalIgnoreCase);
        }
        //2024-01-26 添加工具
        private void button1_Click(object sender, EventArgs e)
        {
            // A cancelled dialog skips the file handling but still reaches the restart at the end
            // of this method.
            OpenFileDialog selectFirmware = new OpenFileDialog();
            if (downloader_flag == true)
            {
                return;
            }
            if (selectFirmware.ShowDialog() == DialogResult.OK)
            {
                // The flags are cleared first so a file of a different kind does not inherit the
                // previous choice.
                prd_file = false;
                upd_file = false;
                ecf_file = false;

                BinFileName = selectFirmware.FileName;

                bool isBinFile = IsBinFile(BinFileName);
                Console.WriteLine(isBinFile ? "文件是.bin扩展的" : "文件不是.bin扩展的");
                if (!isBinFile)
                {
                    // With dcf_file_en false, only .bin is allowed, because a .dcf is made from it
                    // later.
                    if (dcf_file_en==false)
                    {
                        MessageBox.Show("请选择bin文件", "提示！");
                        return;
                    }
                    // Both .dcf and .ecf files become DcfFileName and go through conversion. .prd
                    // and .upd files are already converted, go into PrdFileName, and skip
                    // conversion.
                    bool isDcfFile = IsDcfFile(BinFileName);
                    bool isPrdFile = IsPrdFile(BinFileName);
                    bool isEcfFile = IsEcfFile(BinFileName);
                    bool isUpdFile = IsUpdFile(BinFileName);

                    if (isDcfFile)
                    {
                        //已转换的文件时dcf
                        textBox1.Text = BinFileName;
                        DcfFileName = BinFileName;       
                    }
                    else if (isEcfFile)
                    {
                        //已转换加密的文件时ecf
                        textBox1.Text = BinFileName;
                        DcfFileName = BinFileName;
                        ecf_file = true;
                    }
                    else if (isPrdFile)
                    {
                        //已转换的文件时prd
                        textBox1.Text = BinFileName;
                        PrdFileName = BinFileName;
                        prd_file = true;
                    }
                    else if (isUpdFile)
                    {
                        //已转换的文件时upd
                        textBox1.Text = BinFileName;
                        PrdFileName = BinFileName;
                        upd_file = true;
                    }
                    else
                    {
                        MessageBox.Show("选择文件错误", "提示！");
                        return;
                    }
                }
                else
                {
                    textBox1.Text = BinFileName;
                    // With dcf_file_en true the .bin is used as the .dcf. Otherwise it keeps its folder
                    // and name and gets a .dcf path, so C:\fw\app.bin gives C:\fw\app.dcf, a copy of
                    // the .bin.
                    DcfFileName = dcf_file_en ? BinFileName : Path.ChangeExtension(BinFileName, ".dcf");
                }

                //修改配置文件
                if (!prd_file && !upd_file)
                {
                    // The setting file holds bt_name, which btnPrd_Click and btnDownload_Click
                    // rewrite.
                    string desiredPath = "Settings\\config.setting";
                    // The setting file is expected in a Settings folder beside the chosen file, so
                    // C:\fw\app.bin gives C:\fw\Settings\config.setting. A path without a
                    // directory separator leaves the previous SettingFileName.
                    int lastSeparatorIndex = BinFileName.LastIndexOf(Path.DirectorySeparatorChar);
                    if (lastSeparatorIndex != -1)
                    {
                        SettingFileName = BinFileName.Substring(0, lastSeparatorIndex + 1) + desiredPath;

                        Console.WriteLine(SettingFileName);
                    }
                }
                //修改固件长度信息
                fileInfo = new FileInfo(BinFileName);
                Console.WriteLine("已选择的文件路径为：" + BinFileName);
                //修改配置文件

                string firmwarepath;
                // The firmware path written into the config is the converted file for .prd and
                // .upd, and the .dcf path otherwise.
                if (prd_file || upd_file)
                {
                    firmwarepath = "\"" + PrdFileName + "\" />";
                }
                else
                {
                    firmwarepath = "\"" + DcfFileName + "\" />";
                }
                
                try
                {
                    // 使用StreamReader逐行读取配置文件，修改固件路径的value
                    using (StreamReader sr = new StreamReader(new FileStream(CfgFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8))
                    {
                        StringBuilder sb = new StringBuilder();
                        int num = 0;
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            
                            // num limits this to the first line containing value=. Everything
                            // after value= is replaced, so value="C:\old.dcf" /> becomes
                            // value="C:\fw\app.dcf" />.
                            if (line != null && num == 0 && line.Contains("value=") )
                            {
                                int valueIndex = line.IndexOf("value=");
                                string oldValue = line.Substring(valueIndex + 6);

                                line= line.Replace(oldValue, firmwarepath);
                                num += 1;
                            }
                            // ConfigEnable is forced to True only for files that go through the
                            // setting file. For .prd and .upd it is left as it was.
                            if (line != null && !prd_file && !upd_file && line.Contains("\"ConfigEnable\" value="))
                            {
                                int valueIndex = line.IndexOf("value=");
                                string oldValue = line.Substring(valueIndex + 6);
                                line = line.Replace(oldValue, "\"True\" />");
                            }
                            sb.AppendLine(line);
                        }
                        // 将修改后的内容写回文件
                        File.WriteAllText(CfgFileName, sb.ToString());
                    }

                    Console.WriteLine("已经成功修改了文件内容！");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("发生错误：" + ex.Message);
                }

                //修改批处理文件
                if (!prd_file& !upd_file)
                {
                    // For an .ecf input, no new .ecf name is derived, and the script below writes
                    // no .ecf command.
                    if (ecf_file)
                    {
                        PrdFileName = Path.ChangeExtension(DcfFileName, ".prd");
                        UpdFileName = Path.ChangeExtension(DcfFileName, ".upd");
                        CdpFileName = Path.ChangeExtension(DcfFileName, ".cdp");
                    }
                    else
                    {
                        PrdFileName = Path.ChangeExtension(DcfFileName, ".prd");
                        UpdFileName = Path.ChangeExtension(DcfFileName, ".upd");
                        CdpFileName = Path.ChangeExtension(DcfFileName, ".cdp");
                        EcfFileName = Path.ChangeExtension(DcfFileName, ".ecf");

                    }
                    try
                    {
                        // StreamWriter overwrites any earlier script, so only the latest chosen
                        // file is converted.
                        using (StreamWriter sw = new StreamWriter(srcBatFileName))
                        {
                            string prdCommand;
                            string updCommand;
                            string ecfCommand;

                            // -s .\config.setting is resolved inside the dll folder, because the
                            // script changes into it first.
                            prdCommand = ".\\chg.exe -o \"" + PrdFileName + "\" -i \"" + DcfFileName + "\" -s .\\config.setting";
                            updCommand = ".\\chg.exe -o \"" + UpdFileName + "\" -i \"" + DcfFileName + "\" -s .\\config.setting";
                            ecfCommand = ".\\chg.exe -o \"" + EcfFileName + "\" -i \"" + DcfFileName + "\" -s .\\config.setting";

                            sw.WriteLine("@echo off");
                            // The converter is isp.dll copied to chg.exe, so it exists only while
                            // the script runs.
                            sw.WriteLine("cd dll");
                            sw.WriteLine("copy .\\isp.dll .\\chg.exe");

                            sw.WriteLine(prdCommand);
                            sw.WriteLine(updCommand);
                            if ((!ecf_file )&(dcf_file_en))
                            {
                                sw.WriteLine(ecfCommand);
                            }
                            
                            sw.WriteLine("del /s .\\chg.exe");

                            // The .cdp output is a plain copy of the .upd output.
                            sw.WriteLine("copy \"" + UpdFileName + "\" \"" + CdpFileName + "\"");

                            // With dcf_file_en false, the .upd output is removed and only the .prd
                            // and .cdp outputs remain.
                            if (dcf_file_en==false)
                            {
                                sw.WriteLine("del /s \"" + UpdFileName + "\"");
                            }
                            
                        }
                        Console.WriteLine("成功创建并写入了文件。");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("发生错误：" + ex.Message);
                    }
                }
            }
            else
            {
                Console.WriteLine("未选择任何文件");
            }
            // "Serial port" is the combo box's placeholder text, so any other text counts as a
            // chosen port.
            if (comboBox1.Text != "Serial port")
            {
                FormDownloaderUI_ReStart();
            }
            
        }
        /// <summary>
        /// Converts the chosen .bin, .dcf or .ecf file with the script written by button1_Click.
        /// prd_file and upd_file files are refused because the script was never written for them.
        /// </summary>
        private void btnPrd_Click(object sender, EventArgs e)
        {
            if (downloader_flag == true)
            {
                return;
            }
            if(textBox1.Text == "")
            {
                MessageBox.Show("请选择文件", "提示！");
                return;
            }
            if (prd_file || upd_file)
            {
                MessageBox.Show("此文件无法转换", "提示！");
                return;
            }
            lblStatus.Text = "转换文件......";

            // Names must be 1 to 32 characters long. The same rule is repeated in
            // btnDownload_Click.
            int bt_len = textBox2.Text.Length;
            if (bt_len >32)
            {
                MessageBox.Show("蓝牙名字太长，请重新设置", "提示！");
                return;
            }
            else if (bt_len==0)
            {
                MessageBox.Show("请设置蓝牙名称", "提示！");
                return;
            }

            try
            {
                // 使用StreamReader逐行读取设置文件，修改蓝牙名称的value
                using (StreamReader sr = new StreamReader(new FileStream(SettingFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8))
                {
                    StringBuilder sb = new StringBuilder();
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        if (line!=null && line.Contains("\"bt_name\" value="))
                        {
                            string pattern = "value=([^,]*),?";
                            // Doubling $ keeps it literal in the regex replacement, so a name
                            // typed as A$1 is written as A$1. A missing SettingFileName makes the
                            // FileStream constructor throw and ends in the catch below.
                            string replacement = "value=\"" + textBox2.Text.Replace("$", "$$") + "\" />";
                            line = System.Text.RegularExpressions.Regex.Replace(line, pattern, replacement);
                            Console.WriteLine(line);
                        }
                        sb.AppendLine(line);
                    }
                    // 将修改后的内容写回文件
                    File.WriteAllText(SettingFileName, sb.ToString());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("发生错误：" + ex.Message);
                MessageBox.Show("打开文件失败(set)", "提示！");
                return;
            }




            // The flasher is stopped before conversion and is restarted at the end only when a
            // port is chosen.
            FormDownloaderUI_Close();
            // chg.exe reads DcfFileName, so the temporary copy must exist before the script runs.
            if (dcf_file_en == false)
            {
                File.Copy(BinFileName, DcfFileName, true);
            }
            //修改批处理文件
            
            var baseDirectory = System.Environment.CurrentDirectory;
            srcBatFileName = baseDirectory + @"/prd.dll";
            // The script file is copied rather than renamed, so prd.dll remains for later
            // conversions. Only the prd.bat copy is deleted.
            dstBatFileName = Path.Combine(Directory.GetCurrentDirectory(), baseDirectory + @"/prd.bat");
            
            File.Copy(srcBatFileName, dstBatFileName, true);
            Console.WriteLine("文件已成功复制并更改了后缀！");

            string batPath = "prd.bat";
            try
            {
                // The file name is relative to the current directory and the script is run by
                // cmd.exe. WaitForExit holds the UI thread until the conversion ends.
                Process batProcess = new Process();
                FileInfo batFileInfo = new FileInfo(batPath);
                batProcess.StartInfo.WorkingDirectory=batFileInfo.Directory.FullName;
                batProcess.StartInfo.FileName="cmd.exe";
                batProcess.StartInfo.Arguments="/c " + batFileInfo.Name;
                batProcess.StartInfo.CreateNoWindow = true;
                batProcess.Start();
                batProcess.WaitForExit();
                batProcess.Close();

                lblStatus.Text = "转换完成！";
                File.Delete(dstBatFileName);
            }
            catch (Exception ex)
            {
                Console.WriteLine("发生错误：" + ex.Message);

                File.Delete(dstBatFileName);
                File.Delete(dstExeFileName);
                if (dcf_file_en == false)
                {
                    File.Delete(DcfFileName);
                }
            }
            // Removes the temporary .dcf whether or not the conversion succeeded.
            if ((dcf_file_en == false) && File.Exists(DcfFileName))
            {
                File.Delete(DcfFileName);
            }
            if (comboBox1.Text != "Serial port")
            {
                FormDownloaderUI_ReStart();
            }

        }


        private void btnDownload_Click(object sender, EventArgs e)
        {
            
            // Download needs a running flasher that has sent its handle, which Open or a restart
            // after choosing port and file provides.
            if ((procDownloader != null) && !procDownloader.HasExited && (hWndDL != IntPtr.Zero))
            {
                if (downloader_flag == true)
                {
                    return;
                }
                // The temporary .dcf is made before the flasher reads the file. GetMessageDL
                // deletes it on device change, error or completion.
                if (dcf_file_en == false)
                {
                    File.Copy(BinFileName, DcfFileName, true);
                }
                
                // Files that are already converted carry their own settings, so the Bluetooth name
                // is checked and written only for other files.
                if (prd_file || upd_file)
                {
                    
                }
                else
                {
                    int bt_len = textBox2.Text.Length;
                    if (bt_len > 32)
                    {
                        MessageBox.Show("蓝牙名字太长，请重新设置", "提示！");
                        return;
                    }
                    if (bt_len == 0)
                    {
                        MessageBox.Show("请设置蓝牙名称", "提示！");
                        return;
                    }
                    try
                    {
                        // 使用StreamReader逐行读取设置文件，修改蓝牙名称的value
                        using (StreamReader sr = new StreamReader(new FileStream(SettingFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8))
                        {
                            StringBuilder sb = new StringBuilder();
                            while (!sr.EndOfStream)
                            {
                                string line = sr.ReadLine();
                                if (line != null && line.Contains("\"bt_name\" value="))
                                {
                                    string pattern = "value=([^,]*),?";
                                    string replacement = "value=\"" + textBox2.Text.Replace("$", "$$") + "\" />";
                                    line = System.Text.RegularExpressions.Regex.Replace(line, pattern, replacement);
                                    Console.WriteLine(line);
                                }
                                sb.AppendLine(line);
                            }
                            // 将修改后的内容写回文件
                            File.WriteAllText(SettingFileName, sb.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("发生错误：" + ex.Message);
                        MessageBox.Show("打开文件失败(set)", "提示！");
                        return;
                    }
                }



                // The flasher reports progress back through DownSta messages handled in
                // GetMessageDL.
                SendMessageDL(new object[]{ "StartDownload"});

                lblStatus.Text = "等待";
                // Set after sending, so the handlers that check this flag stay blocked until
                // GetMessageDL clears it.
                downloader_flag = true;
            }
            else
            {
                MessageBox.Show("请先选择串口和文件", "提示！");
            }

        }
        
        /// <summary>
        /// The button is hidden in the designer, so this runs only if it is made visible.
        /// </summary>
        private void btnErase_Click(object sender, EventArgs e)
        {
            SendMessageDL(new object[] { "StartErase" });
        }
        /// <summary>
        /// ReadCodeInfo goes through this delegate so it can be queued with BeginInvoke.
        /// </summary>
        private delegate void delegate_ReadCodeInfo();
        private delegate_ReadCodeInfo dele_ReadCodeInfo;
        private void ReadCodeInfo()
        {
            SendMessageDL(new object[] { "StartReadCodeInfo" });
        }
        
       

        /// <summary>
        /// Parses one reply as fields split on '|', with the command first. Field positions are
        /// fixed per command, and unknown commands are ignored.
        /// </summary>
        private void GetMessageDL(string msg)
        {
            var cmd = msg.Split('|');
            Console.WriteLine( cmd[0]);
            switch (cmd[0])
            {
                //1.启动完成
                case "StartOK":
                    // Only the first StartOK after a start is kept, because the check requires
                    // hWndDL to still be zero.
                    if (cmd.Length == 2 && hWndDL == IntPtr.Zero)
                    {
                        hWndDL = new IntPtr(Convert.ToInt64(cmd[1]));
                    }
                    break;
                //下载端状态更改事件
                case "DevChange":
                    {
                        // A positive value ends any download lock and queues StartReadCodeInfo.
                        // BeginInvoke runs it after this message has been handled, not from inside
                        // the handler.
                        if (Convert.ToInt32(cmd[1]) > 0)
                        {
                            downloader_flag = false;
                            lblStatus.ForeColor = System.Drawing.Color.Blue;
                            this.BeginInvoke(dele_ReadCodeInfo);


                            // The temporary .dcf is no longer needed once the device has changed.
                            if ((dcf_file_en == false)&& File.Exists(DcfFileName))
                            {
                                File.Delete(DcfFileName);
                            }

                        }
                        else
                        {
                            // Zero or negative leaves downloader_flag as it is and only shows the
                            // idle state.
                            lblStatus.Text = "空闲";
                            lblStatus.ForeColor = System.Drawing.Color.Red;
                        }
                    }
                    break;
                //刷新下载端状态
                case "DownSta":
                    //当前烧录进度
                    if (cmd[3] == "下载中")
                    {
                        // A download starting resets the bar to 0 and starts the timer's estimate.
                        bar_done = false;
                        bar_start = true;
                        bar_val = 0;
                        lblStatus.Text = cmd[3];
                    }
                    else if (cmd[3] == "扫描中")
                    {
                        lblStatus.Text = "空闲";
                    }
                    else if (cmd[3] == "就绪")
                    {
                        lblStatus.Text = "就绪";
                    }

                    else if (cmd[3] == "错误")
                    {
                        // An error sets bar_val to 10000, so the next timer tick clamps the bar to
                        // full and stops it.
                        lblStatus.Text = "错误！";
                        downloader_flag = false;
                        bar_done = true;
                        bar_val = 10000;
                        // This pause blocks the UI thread for one second before the temporary file
                        // is deleted.
                        Thread.Sleep(1000);
                        Console.WriteLine("................................");
                        if ((dcf_file_en==false) && File.Exists(DcfFileName))
                        {
                            File.Delete(DcfFileName);
                        }
                    }
                    else
                    {
                        lblStatus.Text = cmd[3];
                    }
                    for (int i = 0; i < cmd.Length; i++)
                    {
                        Console.WriteLine(cmd[i]);
                    }
                    //烧录完成
                    
                    
                    if ("完成" == cmd[3])
                    {
                        // Completion marks bar_done without moving bar_val, so the timer speeds
                        // the bar up to full. The status text was already set to the state string
                        // by the last else branch above.
                        downloader_flag = false;
                        bar_done = true;

                        Thread.Sleep(1000);
                        Console.WriteLine("................................");
                        if ((dcf_file_en == false) && File.Exists(DcfFileName))
                        {
                            File.Delete(DcfFileName);
                        }
                    }
                    break;
                //设备信息
                case "DevInfo":
                    {
                        // Both checksum boxes are hidden in the designer, so these values are
                        // stored but not shown.
                        txtDevChksum.Text = cmd[3];
                    }
                    break;
                case "FileInfo":
                    {
                        txtFwChksum.Text=cmd[5];
                    }
                    break;
            }
        }


        /// <summary>
        /// Joins the arguments with '|', writing null as empty, so ("A", null, 5) gives "A||5".
        /// Nothing is sent when there are no arguments or no flasher handle.
        /// </summary>
        private void SendMessageDL(params object[] args)
        {
            if (args == null || args.Length == 0) { return; }
            if (hWndDL == IntPtr.Zero) { return; }
            //组包
            string strdata = args[0].ToString();
            for (int i = 1; i < args.Length; i++)
            {
                strdata += ("|" + (args[i] == null ? "" : args[i].ToString()));
            }
            //发消息
            COPYDATASTRUCT copyData;
            // cbData counts the bytes in the system default ANSI encoding plus one for the
            // terminator that the LPStr marshalling appends.
            byte[] arr = System.Text.Encoding.Default.GetBytes(strdata);
            copyData.dwData = IntPtr.Zero;
            copyData.cbData = arr.Length + 1;
            copyData.lpData = strdata;
            // With SMTO_BLOCK the call waits up to 3000 ms. A zero return means failure or timeout
            // and closes the whole application.
            if (IntPtr.Zero == SendMessageTimeout(hWndDL, WM_COPYDATA, IntPtr.Zero, ref copyData, SMTO_BLOCK, 3000, IntPtr.Zero))
            {
                MessageBox.Show("Downloader通信异常", "Downloader", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
        }

        /// <summary>
        /// The button text is the state, so opening needs both a file and a port. "已打开" means
        /// running, and any other text takes the open branch.
        /// </summary>
        private void btnOpen_Click(object sender, EventArgs e)
        {
            if (downloader_flag == true)
            {
                return;
            }
            if ((textBox1.Text != "") && (comboBox1.Text != "Serial port"))
            {
                if (btnOpen.Text == "已打开")
                {
                    try
                    {
                        FormDownloaderUI_Close();
                        btnOpen.Text = "已关闭";
                        lblStatus.Text = "空闲";
                        lblStatus.ForeColor = System.Drawing.Color.Red;
                    }
                    catch (Exception)
                    {
                        // The failure texts "已打开！" and "已关闭！" differ from "已打开", so the next click
                        // takes the open branch.
                        btnOpen.Text = "已打开！";
                        MessageBox.Show("错误", "提示！");
                    }
                }
                else
                {
                    try
                    {
                        // Repeats the outer checks, so within this branch only dcf_file_en decides
                        // whether the temporary copy is made.
                        if ((comboBox1.Text != "Serial port") && (textBox1.Text != "") && dcf_file_en== false)
                        {
                            File.Copy(BinFileName, DcfFileName, true);
                        }
                            
                        FormDownloaderUI_Load(null, null);
                        btnOpen.Text = "已打开";
                    }
                    catch (Exception)
                    {
                        btnOpen.Text = "已关闭！";
                        MessageBox.Show("错误", "提示！");
                    }
                }
            }
        }
    }
}
