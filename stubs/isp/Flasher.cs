// Stand-in for the flasher program (dll/isp.dll, started by the form as dll/isp.exe). It drives no
// device: the "device" is the image it last downloaded, held in memory. Started as
// `isp.exe BackShowMode <hwnd>` it makes a hidden window, answers StartOK|<its handle> and then
// the form's WM_COPYDATA commands. Run by the conversion script as `chg.exe -o OUT -i IN -s
// SETTING` it stands in for the converter: OUT becomes a copy of IN.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace Isp
{
    class Flasher : NativeWindow
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessageTimeout(IntPtr hWnd, int wMsg, IntPtr wParam, ref COPYDATASTRUCT lParam, int smto_flags, uint timeout, IntPtr result);
        private const int WM_COPYDATA = 0x004A;
        private const int SMTO_BLOCK = 0x0001;

        readonly IntPtr form;
        byte[] device;

        static int Main(string[] args)
        {
            if (args[0] == "-o")
            {
                if (!File.Exists(args[3]))
                {
                    Console.Error.WriteLine("chg: " + args[3] + " not found");
                    return 1;
                }
                File.Copy(args[3], args[1], true);
                return 0;
            }
            new Flasher(new IntPtr(long.Parse(args[1])));
            Application.Run();
            return 0;
        }

        Flasher(IntPtr form)
        {
            this.form = form;
            CreateHandle(new CreateParams { Caption = "isp" });
            Send("StartOK|" + Handle);
        }

        void Send(string text)
        {
            var data = new COPYDATASTRUCT { cbData = Encoding.UTF8.GetByteCount(text) + 1, lpData = text };
            SendMessageTimeout(form, WM_COPYDATA, IntPtr.Zero, ref data, SMTO_BLOCK, 3000, IntPtr.Zero);
        }

        static string Checksum(byte[] bytes)
        {
            ushort sum = 0;
            foreach (byte b in bytes)
                sum += b;
            return sum.ToString("X4");
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg != WM_COPYDATA)
            {
                base.WndProc(ref m);
                return;
            }
            // isp.config: the firmware path is the first value=, the port the key of the last line.
            string config = File.ReadAllText("isp.config");
            string firmware = Regex.Match(config, "value=\"([^\"]*)\"").Groups[1].Value;
            string port = Regex.Matches(config, "key=\"([^\"]*)\"").Cast<Match>().Last().Groups[1].Value;
            switch (((COPYDATASTRUCT)m.GetLParam(typeof(COPYDATASTRUCT))).lpData)
            {
                case "StartDownload":
                    if (!File.Exists(firmware) || new FileInfo(firmware).Length == 0)
                        Send("DownSta|" + port + "|0|错误");
                    else
                        new Thread(() => Download(port, File.ReadAllBytes(firmware))).Start();
                    break;
                case "StartReadCodeInfo":
                    byte[] file = File.Exists(firmware) ? File.ReadAllBytes(firmware) : new byte[0];
                    Send("DevInfo|" + port + "|0|" + (device == null ? "0000" : Checksum(device)));
                    Send("FileInfo|" + firmware + "|" + file.Length + "|0|0|" + Checksum(file));
                    break;
                case "StartErase":
                    device = null;
                    Send("DownSta|" + port + "|0|就绪");
                    break;
            }
        }

        // One second per started 50 KiB block.
        void Download(string port, byte[] image)
        {
            Send("DownSta|" + port + "|0|下载中");
            Thread.Sleep(1000 * ((image.Length + 50 * 1024 - 1) / (50 * 1024)));
            device = image;
            Send("DownSta|" + port + "|0|完成");
            Send("DevChange|1");
        }
    }
}
