/*
 * Drives the downloader form end to end through its own controls. A timer answers the file dialog
 * and message boxes, reflection reaches private fields and non-public methods, and WaitFor pumps
 * window messages while the flasher process reports back to the form. Each test gets a freshly
 * shown form and its own temporary folder for firmware files. Dispose closes the form, deletes
 * that folder and writes back the dll/isp.config text read at construction, because choosing a
 * port or a file rewrites that config. Most tests choose a port, pick a file through button1, wait
 * for the flasher, then download, erase or convert and check labels, text boxes and files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DownloaderUI;
using Xunit;

namespace Tests
{
    // The tests run from the layout folder (out/), as the program does, with the real flasher
    // stand-in and user32 stand-in, and share its dll/ folder, so they run one after another.
    public class FormTests : IDisposable
    {
        readonly FormDownloaderUI form = new FormDownloaderUI();
        /// <summary>
        /// The Guid in "N" format gives 32 hex digits without hyphens, so every test instance
        /// writes its firmware into a separate folder.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "fw" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read before the form is shown, so this holds the config as it was before any test
        /// rewrote it.
        /// </summary>
        readonly string config = File.ReadAllText("dll/isp.config");

        public FormTests()
        {
            Directory.CreateDirectory(folder);
            // Showing creates the window handle, so the form's message handling can run while
            // WaitFor pumps messages.
            form.Show();
        }

        public void Dispose()
        {
            // A test may already have closed the form, and closing a disposed form is skipped.
            if (!form.IsDisposed)
                form.Close();
            // The recursive delete also removes the Settings subfolder and any converted outputs
            // written beside the firmware.
            Directory.Delete(folder, true);
            File.WriteAllText("dll/isp.config", config);
        }

        T Find<T>(string name) where T : Control
        {
            // Searches all nested controls. A missing name makes [0] throw, and a control of
            // another type makes the cast throw, so a renamed control fails the test at once.
            return (T)form.Controls.Find(name, true)[0];
        }

        T Field<T>(string name)
        {
            // Looks up a private instance field by name. An unknown name makes GetField return
            // null, so GetValue throws instead of returning a default.
            return (T)typeof(FormDownloaderUI).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        static IEnumerable<Control> All(Control parent)
        {
            // Flattens the tree depth first, with each child followed by its descendants. The
            // parent itself is left out.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        // Waits, with the window's messages handled, until done() holds.
        static void WaitFor(Func<bool> done, int seconds = 15)
        {
            var watch = Stopwatch.StartNew();
            // Condition first, then DoEvents, so the form handles messages from the flasher and
            // its timers without the test thread blocking.
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            // done() is checked once more, so a condition that became true just as time ran out
            // still passes. Otherwise the assert fails the test after the timeout.
            Assert.True(done());
        }

        // Clicks as a user would, answering the modal dialogs from a timer: the file dialog gets
        // the file, a message box is read and closed. Gives the last message shown, or null.
        static string Click(Button button, string file = null)
        {
            string message = null;
            // A Windows Forms timer ticks on the UI thread, and it keeps ticking inside the modal
            // loop of a dialog that PerformClick opens, which is how the handler can reach that
            // dialog.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Copied to an array because closing a dialog changes OpenForms while it is being
                // enumerated.
                foreach (Form dialog in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (dialog.GetType().Name == "MessageBoxForm")
                    {
                        // The message box's form type and its private text field are found by
                        // name. The text is kept, so when several boxes appear the last one wins.
                        message = (string)dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                        dialog.Close();
                    }
                    else if (dialog.Text == "Open" && file != null)
                    {
                        // The file name box is the editable (DropDown style) combo box of the Open
                        // dialog.
                        All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                        All(dialog).OfType<Button>().First(b => b.Text == "Open").PerformClick();
                        // Cleared so that a later Open dialog during the same click is left alone.
                        file = null;
                    }
                }
            };
            timer.Start();
            // Returns only after the click handler has finished, including any modal dialogs it
            // opened, so the timer can be stopped right after.
            button.PerformClick();
            timer.Stop();
            return message;
        }

        void ChoosePort()
        {
            var ports = Find<ComboBox>("comboBox1");
            // The drop-down opening lists the ports.
            typeof(ComboBox).GetMethod("OnDropDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ports, new object[] { EventArgs.Empty });
            // Selecting a port rewrites the port line of dll/isp.config, as
            // ChoosingAPortRewritesOnlyThePortLine checks.
            ports.SelectedIndex = 0;
        }

        string Firmware(string name, int length)
        {
            string path = Path.Combine(folder, name);
            // The bytes are i*7 truncated to a byte, for example i = 37 gives 259, which becomes
            // 3, so the contents vary and the checksum depends on the length.
            File.WriteAllBytes(path, Enumerable.Range(0, length).Select(i => (byte)(i * 7)).ToArray());
            return path;
        }

        // A firmware with the Bluetooth setting file beside it, in Settings/config.setting.
        string FirmwareWithSettings(string name)
        {
            Directory.CreateDirectory(Path.Combine(folder, "Settings"));
            // The setting file holds a single bt_name line. The conversion and .dcf download tests
            // then expect the entered name to be written into it.
            File.WriteAllText(Setting, "<add key=\"bt_name\" value=\"BT-BOX\" />\n");
            return Firmware(name, 1000);
        }

        string Setting
        {
            get { return Path.Combine(folder, "Settings", "config.setting"); }
        }

        bool FlasherRunning()
        {
            var flasher = Field<Process>("procDownloader");
            // Counts as running only when the process is alive and hWndDL is nonzero, so a process
            // that has started but whose window handle is not yet set does not count.
            return flasher != null && !flasher.HasExited && Field<IntPtr>("hWndDL") != IntPtr.Zero;
        }

        static string Checksum(string path)
        {
            // A 16-bit sum that wraps the same way as the flasher's Checksum, written as four
            // upper-case hex digits. For example, bytes FF and 02 give 0101.
            ushort sum = 0;
            foreach (byte b in File.ReadAllBytes(path))
                sum += b;
            return sum.ToString("X4");
        }

        [Fact]
        public void StartShowsTheOfflineWindow()
        {
            Assert.Equal("ISPLoader v3.0.9", form.Text);
            Assert.Equal("offline", Find<Label>("lblStatus").Text);
            Assert.Equal("已关闭", Find<Button>("btnOpen").Text);
        }

        [Fact]
        public void OpenStartsTheFlasherAndASecondClickStopsIt()
        {
            ChoosePort();
            Click(Find<Button>("button1"), Firmware("app.prd", 1000));
            // With port and file chosen the flasher is already started: the click closes it.
            WaitFor(FlasherRunning);
            Assert.Equal("已打开", Find<Button>("btnOpen").Text);
            Click(Find<Button>("btnOpen"));
            Assert.True(Field<Process>("procDownloader").HasExited);
            // The executable under dll/ exists only while the flasher runs.
            Assert.False(File.Exists("dll/isp.exe"));
            Assert.Equal("已关闭", Find<Button>("btnOpen").Text);
            // A click while closed starts the flasher again with the port and file already chosen.
            Click(Find<Button>("btnOpen"));
            WaitFor(FlasherRunning);
            Assert.Equal("已打开", Find<Button>("btnOpen").Text);
        }

        // Below 50 KiB the file counts as one block.
        [Theory]
        [InlineData(100 * 1024)]
        [InlineData(10 * 1024)]
        public void DownloadFillsTheBarAndReadsBackTheChecksums(int length)
        {
            string firmware = Firmware("app.prd", length);
            ChoosePort();
            Click(Find<Button>("button1"), firmware);
            WaitFor(FlasherRunning);
            Click(Find<Button>("btnDownload"));
            // Read right after the click, before the flasher has answered.
            Assert.Equal("等待", Find<Label>("lblStatus").Text);
            // The flasher sleeps one second per started 50 KiB block, so 100 KiB takes 2 s and 10
            // KiB takes 1 s, well inside the 15 s wait.
            WaitFor(() => Find<Label>("lblStatus").Text == "完成" && Find<TextBox>("txtDevChksum").Text != "");
            WaitFor(() => Find<ProgressBar>("progBar").Value == 10000);
            // The device checksum comes from the image the flasher now holds, and the file
            // checksum from the file on disk, so both match the firmware.
            Assert.Equal(Checksum(firmware), Find<TextBox>("txtDevChksum").Text);
            Assert.Equal(Checksum(firmware), Find<TextBox>("txtFwChksum").Text);
        }

        [Fact]
        public void DownloadWithoutAFlasherAsksForPortAndFile()
        {
            // With no port or file chosen, no flasher is running, so a message box is shown
            // instead.
            Assert.Equal("请先选择串口和文件", Click(Find<Button>("btnDownload")));
        }

        [Fact]
        public void DownloadOfAMissingFirmwareEndsInErrorAndUnlocks()
        {
            string firmware = Firmware("app.prd", 1000);
            ChoosePort();
            Click(Find<Button>("button1"), firmware);
            WaitFor(FlasherRunning);
            // Deleted after the flasher started, so the flasher's own existence check fails and it
            // answers with an error status.
            File.Delete(firmware);
            Click(Find<Button>("btnDownload"));
            WaitFor(() => Find<Label>("lblStatus").Text == "错误！");
            // A second download is accepted and goes back to the waiting status, which shows the
            // error released the button.
            Click(Find<Button>("btnDownload"));
            Assert.Equal("等待", Find<Label>("lblStatus").Text);
            WaitFor(() => Find<Label>("lblStatus").Text == "错误！");
        }

        [Fact]
        public void EraseEmptiesTheDevice()
        {
            ChoosePort();
            Click(Find<Button>("button1"), Firmware("app.prd", 1000));
            WaitFor(FlasherRunning);
            // btnErase_Click is private and is called with a null sender, so the handler must not
            // rely on sender.
            typeof(FormDownloaderUI).GetMethod("btnErase_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            // The flasher clears its stored image on erase and answers with this status.
            WaitFor(() => Find<Label>("lblStatus").Text == "就绪");
        }

        [Fact]
        public void ClosingTheWindowStopsTheFlasher()
        {
            ChoosePort();
            Click(Find<Button>("button1"), Firmware("app.prd", 1000));
            WaitFor(FlasherRunning);
            // Taken before Close, while the form can still be read.
            var flasher = Field<Process>("procDownloader");
            form.Close();
            Assert.True(flasher.HasExited);
            Assert.False(File.Exists("dll/isp.exe"));
        }

        [Fact]
        public void ChoosingAPortRewritesOnlyThePortLine()
        {
            string[] before = File.ReadAllLines("dll/isp.config");
            ChoosePort();
            string port = Find<ComboBox>("comboBox1").Text;
            // Every line is expected unchanged except the one holding key="COM1", which becomes
            // the chosen port with value True and a four-space indent.
            Assert.Equal(before.Select(line => line.Contains("key=\"COM1\"") ? "    <add key=\"" + port + "\" value=\"True\" />" : line),
                File.ReadAllLines("dll/isp.config"));
        }

        [Fact]
        public void ChoosingADcfWritesTheConfigAndTheScript()
        {
            string firmware = FirmwareWithSettings("app.dcf");
            Click(Find<Button>("button1"), firmware);
            string config = File.ReadAllText("dll/isp.config");
            Assert.Contains("value=\"" + firmware + "\" />", config);
            Assert.Contains("\"ConfigEnable\" value=\"True\" />", config);
            // prd.dll in the working directory receives the converter command line, with the .prd
            // output placed beside the .dcf input.
            Assert.Contains(".\\chg.exe -o \"" + Path.Combine(folder, "app.prd") + "\" -i \"" + firmware + "\"", File.ReadAllText("prd.dll"));
        }

        [Fact]
        public void ChoosingAnotherFileTypeIsRefused()
        {
            // An extension outside those accepted is refused with a message box.
            Assert.Equal("选择文件错误", Click(Find<Button>("button1"), Firmware("app.txt", 10)));
        }

        // A .bin is converted as it is; an upper-case extension still gives the output names.
        [Theory]
        [InlineData("app.dcf")]
        [InlineData("APP.DCF")]
        [InlineData("app.bin")]
        public void ConvertWritesTheNameAndTheFourOutputs(string file)
        {
            string firmware = FirmwareWithSettings(file);
            Click(Find<Button>("button1"), firmware);
            Find<TextBox>("textBox2").Text = "Speaker-01";
            // The converter copies its input to its output, so each of the four outputs must be
            // byte-for-byte equal to the firmware.
            Click(Find<Button>("btnPrd"));
            Assert.Equal("转换完成！", Find<Label>("lblStatus").Text);
            Assert.Contains("value=\"Speaker-01\" />", File.ReadAllText(Setting));
            foreach (string output in new[] { ".prd", ".upd", ".ecf", ".cdp" })
                Assert.Equal(File.ReadAllBytes(firmware), File.ReadAllBytes(Path.ChangeExtension(firmware, output)));
            // The converter executable is removed from dll/ once the conversion is done.
            Assert.False(File.Exists("dll/chg.exe"));
        }

        [Fact]
        public void ConvertChecksTheFileAndTheBluetoothName()
        {
            var convert = Find<Button>("btnPrd");
            var name = Find<TextBox>("textBox2");
            // The checks run in order: file chosen, name present, name length, then file type. A
            // 33-character name is refused.
            Assert.Equal("请选择文件", Click(convert));
            Click(Find<Button>("button1"), FirmwareWithSettings("app.dcf"));
            name.Text = "";
            Assert.Equal("请设置蓝牙名称", Click(convert));
            name.Text = new string('A', 33);
            Assert.Equal("蓝牙名字太长，请重新设置", Click(convert));
            Click(Find<Button>("button1"), Firmware("app.prd", 10));
            // A .prd file is accepted as a choice but refused for conversion.
            Assert.Equal("此文件无法转换", Click(convert));
        }

        [Fact]
        public void DownloadOfADcfChecksAndWritesTheBluetoothName()
        {
            ChoosePort();
            Click(Find<Button>("button1"), FirmwareWithSettings("app.dcf"));
            WaitFor(FlasherRunning);
            var name = Find<TextBox>("textBox2");
            name.Text = "";
            // An empty name stops the download before it reaches the flasher.
            Assert.Equal("请设置蓝牙名称", Click(Find<Button>("btnDownload")));
            name.Text = "Speaker-02";
            Click(Find<Button>("btnDownload"));
            // The name is already written to the setting file when the click returns, before the
            // download finishes.
            Assert.Contains("value=\"Speaker-02\" />", File.ReadAllText(Setting));
            WaitFor(() => Find<Label>("lblStatus").Text == "完成");
        }
    }
}
