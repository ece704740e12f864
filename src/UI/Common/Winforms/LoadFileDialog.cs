/*
 * Wraps the Windows Forms open dialog and the encoding-aware save dialog in static methods that
 * return plain result structs instead of dialog objects. Both return a default struct, with a null
 * path field, when the user cancels; the load method also does so after logging any exception.
 */
using System;
using System.Windows.Forms;

using Melradex.Services.Contracts.FS;
using Melradex.Shared.Log;

namespace Melradex.UI.Common.Winforms
{
    /// <summary>
    /// Filled only after an OK result; otherwise FilePath stays null.
    /// </summary>
    public struct SaveDialogResult
    {
        public string FilePath { get; set; }
        public EncodingType Encoding { get; set; }
    }

    public class LoadFileDialog
    {
        public static LoadDialogResult CommonLoadDialog(int handle,
                                     string header,
                                     string customFilter,
                                     string defaultFormat,
                                     bool multiSelect,
                                     string initialPath)
        {
            try
            {
                // RestoreDirectory puts the process's current directory back after the dialog
                // closes.
                using (OpenFileDialog loadFileDialog = new OpenFileDialog
                {
                    RestoreDirectory = true,
                    DefaultExt = defaultFormat,
                    Multiselect = multiSelect,
                    Title = header,
                    Filter = customFilter,
                    InitialDirectory = initialPath
                })
                {
                    if (loadFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        // FileNames holds every selected path, a single entry when Multiselect is
                        // false.
                        return new LoadDialogResult()
                        {
                            FilePaths = loadFileDialog.FileNames
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so callers see the same empty result
                // as after a cancel.
                MELRADEXLogger.LogException("Error during load file dialog", ex);
            }

            return new LoadDialogResult();
        }
    }

    public class EncodingSaveDialogFactory
    {
        /// <summary>
        /// A null or empty customFilter falls back to the built-in list; the default handle of -1
        /// shows the dialog without an owner.
        /// </summary>
        public static SaveDialogResult CommonFilterSaveDialog(int handle = -1, string customFilter = "", string customDefaultExtenstion = "csv")
        {

            SaveDialogResult result = new SaveDialogResult();
            var saveDialog = new EncodingSaveDialog();

            var filter = "";
            if (string.IsNullOrEmpty(customFilter))
            {
                filter = MakeCommonFilter();
            }
            else
            {
                filter = customFilter;
            }


            saveDialog.Filter = filter;
            saveDialog.DefaultExt = customDefaultExtenstion;
            // The combo always starts on UTF8, whatever was chosen before, since a new dialog is
            // made on each call.
            saveDialog.Encoding = EncodingType.UTF8;

            if (saveDialog.ShowDialog(handle) == DialogResult.OK)
            {
                result.FilePath = saveDialog.FileName;
                result.Encoding = saveDialog.Encoding;
            }

            return result;
        }

        /// <summary>
        /// Builds nine description|pattern pairs joined by '|', the format EncodingSaveDialog turns
        /// into NUL separators; CSV comes first.
        /// </summary>
        private static string MakeCommonFilter()
        {

            var filter = new System.Text.StringBuilder();
            filter.Append("Comma-separated values (*.csv)|*.csv|");
            filter.Append("dBASE-III format (*.dbf)|*.dbf|");
            filter.Append("Data Interchange Format (*.dif)|*.dif|");
            filter.Append("Text format (*.txt)|*.txt|");
            filter.Append("Lotus 1-2-3 format (*.wks)|*.wks|");
            filter.Append("Lotus 1-2-3 format (*.wk1)|*.wk1|");
            filter.Append("Powersoft Report format (*.psr)|*.psr|");
            filter.Append("Microsoft Excel8 and higher format (*.xls)|*.xls|");
            filter.Append("Extensible Markup Language (*.XML)|*.xml");
            return filter.ToString();
        }
    }
}
