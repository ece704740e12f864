/*
 * Makes a temporary folder holding two text files and opens the load dialog on it twice. Each time
 * a WinForms timer finds the modal form, types names into its editable combo box and clicks a
 * named button. Choosing Open should return both full paths, and Cancel should return a null list.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Melradex.UI.Common.Winforms;
using Xunit;

namespace Melradex.Tests
{
    /// <summary>
    /// Runs the WinForms load dialog in the Xvfb display while a timer answers it.
    /// </summary>
    [Collection("WinForms dialogs")]
    public class LoadFileDialogTests
    {
        [Fact]
        public void CommonLoadDialogGivesTheChosenPathsAndNullOnCancel()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            File.WriteAllText(Path.Combine(folder, "b.txt"), "b");

            // Quoted names separated by a space select several files at once; the assertion sorts
            // the result, so the order the paths come back in does not matter.
            var chosen = RunDialog(folder, "\"a.txt\" \"b.txt\"", "Open");
            var cancelled = RunDialog(folder, "a.txt", "Cancel");

            Assert.Equal(new[] { Path.Combine(folder, "a.txt"), Path.Combine(folder, "b.txt") }, chosen.FilePaths.OrderBy(p => p));
            Assert.Null(cancelled.FilePaths);
        }

        private static Melradex.Services.Contracts.FS.LoadDialogResult RunDialog(string folder, string fileNames, string button)
        {
            // A WinForms timer ticks through the message loop that the modal dialog keeps running,
            // so its handler runs while CommonLoadDialog is still blocked.
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (sender, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                    // Until the dialog has opened there is no modal form, and the handler just
                    // waits for the next 200 ms tick.
                    if (dialog == null)
                    {
                        return;
                    }
                    // Stopping before acting keeps later ticks from answering the same dialog a
                    // second time.
                    timer.Stop();
                    Control[] controls = AllControls(dialog).ToArray();
                    // The first combo box with the DropDown style is taken to be the file-name
                    // field.
                    controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileNames;
                    // Ampersands are stripped because WinForms uses them to mark access keys, so
                    // "&Open" matches "Open".
                    controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
                };
                timer.Start();
                return LoadFileDialog.CommonLoadDialog(0, "Load", "Text (*.txt)|*.txt", "txt", true, folder);
            }
        }

        private static System.Collections.Generic.IEnumerable<Control> AllControls(Control parent)
        {
            // Recurses depth-first, listing each child right before all of its descendants.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));
        }
    }
}
