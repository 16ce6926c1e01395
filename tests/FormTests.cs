using System.Windows.Forms;
using DownloaderUI;
using Xunit;

namespace Tests
{
    // The tests run from the layout folder (out/), as the program does, and share its dll/ folder,
    // so they run one after another.
    public class FormTests
    {
        static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        [Fact]
        public void StartShowsTheOfflineWindow()
        {
            var form = new FormDownloaderUI();
            form.Show();
            Application.DoEvents();
            Assert.Equal("ISPLoader v3.0.9", form.Text);
            Assert.Equal("offline", Find<Label>(form, "lblStatus").Text);
            Assert.Equal("已关闭", Find<Button>(form, "btnOpen").Text);
            form.Close();
        }
    }
}
