/*
 * Tests the encoding-aware save dialog by sending it typed answer lines through standard input.
 * Answer writes the lines into a new pipe, points file descriptor 0 at the pipe, runs the dialog
 * call, and then puts the original standard input back. The test asserts a chosen path and
 * encoding, an OK result that keeps a preset encoding, and a null path when the answer is an empty
 * line.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Melradex.UI.Common.Winforms;
using Xunit;

namespace Melradex.Tests
{
    /// <summary>
    /// Answers the save dialog (the comdlg32 stand-in reads standard input) through a pipe put on
    /// file descriptor 0 for the call.
    /// </summary>
    [Collection("WinForms dialogs")]
    public class EncodingSaveDialogTests
    {
        /// <summary>
        /// These libc imports are used only by Answer to swap file descriptor 0, so the test needs
        /// a runtime that can load libc.
        /// </summary>
        [DllImport("libc")]
        private static extern int pipe(int[] fds);

        [DllImport("libc")]
        private static extern int dup(int fd);

        [DllImport("libc")]
        private static extern int dup2(int fd, int fd2);

        [DllImport("libc")]
        private static extern int close(int fd);

        [DllImport("libc")]
        private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

        [Fact]
        public void SaveDialogGivesTheAnsweredPathAndEncodingAndNullOnCancel()
        {
            // The dialog is preset to ANSI, so the test can check that a blank encoding line
            // leaves that preset unchanged.
            var dialog = new EncodingSaveDialog { Filter = "Text (*.txt)|*.txt", DefaultExt = "txt", Encoding = EncodingType.ANSI };

            // Each answer line fills one prompt in turn: name first, then encoding; "report" is
            // expected to come back as report.csv in the current directory.
            var chosen = Answer("report\nUnicode\n", () => EncodingSaveDialogFactory.CommonFilterSaveDialog());
            var kept = Answer("plan.txt\n\n", () => dialog.ShowDialog());
            // A lone newline gives an empty name, which the assertions expect to yield a null
            // FilePath.
            var cancelled = Answer("\n", () => EncodingSaveDialogFactory.CommonFilterSaveDialog());

            Assert.Equal(Path.Combine(Environment.CurrentDirectory, "report.csv"), chosen.FilePath);
            Assert.Equal(EncodingType.Unicode, chosen.Encoding);
            Assert.Equal(DialogResult.OK, kept);
            Assert.Equal(Path.Combine(Environment.CurrentDirectory, "plan.txt"), dialog.FileName);
            Assert.Equal(EncodingType.ANSI, dialog.Encoding);
            Assert.Null(cancelled.FilePath);
        }

        private static T Answer<T>(string lines, Func<T> show)
        {
            // pipe puts the read end in fds[0] and the write end in fds[1].
            var fds = new int[2];
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(lines);
            Assert.Equal(0, pipe(fds));
            write(fds[1], bytes, new IntPtr(bytes.Length));
            // Closing the write end after writing means a reader hits end of file after the last
            // line instead of waiting for more input.
            close(fds[1]);
            // dup keeps a copy of the real standard input, and dup2 then makes descriptor 0 read
            // from the pipe; the pipe's own read descriptor is closed because fd 0 now refers to
            // it.
            int saved = dup(0);
            dup2(fds[0], 0);
            close(fds[0]);
            try
            {
                return show();
            }
            finally
            {
                // Running in finally restores standard input even if the dialog throws, and
                // closing the saved copy keeps descriptors from piling up across calls.
                dup2(saved, 0);
                close(saved);
            }
        }
    }
}
