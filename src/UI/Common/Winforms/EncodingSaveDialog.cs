/*
 * Shows the native Windows save dialog via GetSaveFileName and adds an Encoding label and
 * drop-down list below the file-type row, so the caller gets back both a path and an encoding.
 * ShowDialog fills an OPENFILENAME from the Filter, DefaultExt and FileName properties, picks the
 * screen used for centering and installs HookProc as the dialog hook. During the modal call the
 * dialog sends messages to HookProc: WM_INITDIALOG centers and enlarges the window and builds the
 * two controls, CDN_FILEOK copies the combo selection into encodingType, and WM_DESTROY removes
 * the controls.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;

namespace Melradex.UI.Common.Winforms
{
    public class EncodingSaveDialog
    {
        #region WinApiEnumsFunctions

        /// <summary>
        /// Mirrors the native OPENFILENAME layout, so field order and types must not change; its
        /// CharSet.Auto must agree with GetSaveFileName's so the strings and the entry point use
        /// the same character width.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct OPENFILENAME
        {
            public int lStructSize;
            public IntPtr hwndOwner;
            public IntPtr hInstance;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrFilter;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrCustomFilter;
            public int nMaxCustFilter;
            public int nFilterIndex;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrFile;
            public int nMaxFile;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrFileTitle;
            public int nMaxFileTitle;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrInitialDir;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrTitle;
            public int Flags;
            public short nFileOffset;
            public short nFileExtension;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrDefExt;
            public IntPtr lCustData;
            public OFNHookProcDelegate lpfnHook;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpTemplateName;
            public IntPtr pvReserved;
            public int dwReserved;
            public int FlagsEx;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern bool DestroyWindow(int hwnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int GetDlgItem(int hDlg, int nIDDlgItem);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int CreateWindowEx(int dwExStyle, string lpClassName, string lpWindowName, UInt32 dwStyle, int x, int y, int nWidth, int nHeight, int hWndParent, int hMenu, int hInstance, int lpParam);

        [DllImport("user32.dll")]
        static extern bool ScreenToClient(int hWnd, ref POINT lpPoint);

        /// <summary>
        /// Returns false both on cancel and on failure; ShowDialog tells the two apart with
        /// CommDlgExtendedError.
        /// </summary>
        [DllImport("Comdlg32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool GetSaveFileName([In, Out] ref OPENFILENAME lpofn);

        [DllImport("Comdlg32.dll")]
        static extern int CommDlgExtendedError();

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(int hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint
           uFlags);

        [DllImport("user32.dll")]
        static extern bool GetWindowRect(int hWnd, ref RECT lpRect);

        [DllImport("user32.dll")]
        static extern int GetParent(int hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern bool SetWindowText(int hWnd, string lpString);

        [DllImport("user32.dll")]
        static extern int SendMessage(int hWnd, int Msg, int wParam, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int SendMessage(int hWnd, int Msg, int wParam, string lParam);

        /// <summary>
        /// With OFN_EXPLORER, hdlg is the hook's child dialog and the visible window is its parent,
        /// hence GetParent in InitDialog. Returning 0 for every message leaves default processing
        /// to the dialog.
        /// </summary>
        int HookProc(int hdlg, int msg, int wParam, IntPtr lParam)
        {
            switch (msg)
            {
                case WM_DESTROY:
                    TryDestroyWindow(comboHandle);
                    TryDestroyWindow(labelHandle);
                    break;
                case WM_INITDIALOG:
                    InitDialog(hdlg);
                    break;
                case WM_NOTIFY:
                    Notify(lParam);
                    break;
            }
            return 0;
        }
        /// <summary>
        /// A handle of 0 means the control was never created, so nothing is destroyed.
        /// </summary>
        private void TryDestroyWindow(int handle)
        {
            if (handle != 0)
                DestroyWindow(handle);
        }

        private void Notify(IntPtr lParam)
        {
            NMHDR notifyData = (NMHDR)Marshal.PtrToStructure(lParam, typeof(NMHDR));
            // CDN_FILEOK arrives when the user confirms a name, so the selection is read only
            // then; after a cancel, encodingType keeps its value from before ShowDialog.
            if (notifyData.Code == CDN_FILEOK)
            {
                // The row index is cast straight to the enum, relying on the row order set in
                // CreateComboBox.
                encodingType = (EncodingType)SendMessage(comboHandle, CB_GETCURSEL, 0, 0);
            }
        }

        /// <summary>
        /// Order matters: parent is read by every later step, and CreateLabel stores in fontLabel
        /// the font that CreateComboBox applies to the combo.
        /// </summary>
        private void InitDialog(int hdlg)
        {
            parent = GetParent(hdlg);
            SetWindowPosition();
            CreateLabel();
            comboHandle = CreateComboBox(fontLabel);
        }

        private void SetWindowPosition()
        {
            var dialogSizes = new RECT();
            GetWindowRect(parent, ref dialogSizes);

            var screenSize = activeScreen.Bounds;

            // Screen center minus half the dialog size, in desktop coordinates. Example: a monitor
            // from Left 1920 to Right 3840 and a dialog 800 wide give (5760 - 800) / 2 = 2480,
            // which is 560 pixels in from that monitor's left edge.
            int x = (((screenSize.Right + screenSize.Left) - (dialogSizes.Right - dialogSizes.Left)) / 2);
            int y = (((screenSize.Bottom + screenSize.Top) - (dialogSizes.Bottom - dialogSizes.Top))) / 2;

            // Height grows by 32 pixels to make room for the added row; the z-order is kept.
            SetWindowPos(parent, 0, x, y, dialogSizes.Right - dialogSizes.Left, dialogSizes.Bottom - dialogSizes.Top + 32, SWP_NOZORDER);
        }

        public enum PointLocation
        {
            BottomLeft,
            TopRight
        }

        private void CreateLabel()
        {
            // Control 1089 of the dialog anchors the label, which goes 12 pixels below its
            // bottom-left corner, within the 32 pixels SetWindowPosition added.
            var fileTypeLabel = GetDlgItem(parent, 1089);
            RECT rc = new RECT();
            GetWindowRect(fileTypeLabel, ref rc);
            POINT pt = MakePoint(rc, PointLocation.BottomLeft);

            labelHandle = CreateWindowEx(
                      0,
                      "STATIC",
                      "mylabel",
                      WS_VISIBLE | WS_CHILD | WS_TABSTOP,
                      pt.X,
                      pt.Y + 12,
                      200,
                      100,
                      parent,
                      0,
                      0,
                      0);

            // Replaces the placeholder text given to CreateWindowEx; the ampersand makes E the
            // underlined mnemonic.
            SetWindowText(labelHandle, "&Encoding:");
            SetLabelFont(fileTypeLabel);
        }

        /// <summary>
        /// GetWindowRect gives screen coordinates but child windows are placed in the parent's
        /// client coordinates, so the chosen corner is converted before it is returned.
        /// </summary>
        private POINT MakePoint(RECT rectangle, PointLocation location)
        {
            POINT point = new POINT();

            switch (location)
            {
                case PointLocation.BottomLeft:
                    point.X = rectangle.Left;
                    point.Y = rectangle.Bottom;
                    break;
                case PointLocation.TopRight:
                    point.X = rectangle.Right;
                    point.Y = rectangle.Top;
                    break;

            }

            ScreenToClient(parent, ref point);
            return point;
        }

        /// <summary>
        /// Gives the label the font of the anchor control and keeps that font handle in fontLabel
        /// for the combo.
        /// </summary>
        private void SetLabelFont(int fileTypeWindow)
        {
            fontLabel = SendMessage(fileTypeWindow, WM_GETFONT, 0, 0);
            SendMessage(labelHandle, WM_SETFONT, fontLabel, 0);
        }

        private int CreateComboBox(int fontHandle)
        {
            // Control 1136 anchors the combo, which is placed 8 pixels below it and made as wide
            // as it.
            var fileTypeCombo = GetDlgItem(parent, 1136);
            var fileTypeRect = new RECT();
            GetWindowRect(fileTypeCombo, ref fileTypeRect);

            var encodingPoint = MakePoint(fileTypeRect, PointLocation.BottomLeft);
            var encodingPointRight = MakePoint(fileTypeRect, PointLocation.TopRight);
            // Both corners are converted alike, so the difference is the control's width, e.g.
            // Left 100 and Right 350 give 250.
            int encodingComboWidth = encodingPointRight.X - encodingPoint.X;

            // For a drop-down list the height of 100 includes the list that opens below the box.
            var comboBox = CreateWindowEx(
                      0,
                      "ComboBox",
                      "mycombobox",
                      WS_CHILD | WS_VISIBLE | WS_TABSTOP | CBS_DROPDOWNLIST | CBS_HASSTRINGS,
                      encodingPoint.X,
                      encodingPoint.Y + 8,
                      encodingComboWidth,
                      100,
                      parent,
                      0,
                      0,
                      0);
            SendMessage(comboBox, WM_SETFONT, fontHandle, 0);

            // The row order must match the integer values of EncodingType, because CB_SETCURSEL
            // below and Notify cast between row index and enum.
            SendMessage(comboBox, CB_ADDSTRING, 0, "UTF-8");
            SendMessage(comboBox, CB_ADDSTRING, 0, "Unicode");
            SendMessage(comboBox, CB_ADDSTRING, 0, "Unicode Big Endian");
            SendMessage(comboBox, CB_ADDSTRING, 0, "ANSI");
            SendMessage(comboBox, CB_SETCURSEL, (int)encodingType, 0);

            return comboBox;
        }

        #endregion

        private string filter = "";
        private string defaultExt = "";
        private string fileName = "";

        #region Winforms Wrappers
        public string DefaultExt
        {
            get
            {
                return defaultExt;
            }
            set
            {
                defaultExt = value;
            }
        }

        public string Filter
        {
            get
            {
                return filter;
            }
            set
            {
                filter = value;
            }
        }

        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
            }
        }

        /// <summary>
        /// Selects the initial combo row before ShowDialog and holds the user's choice after an OK
        /// result.
        /// </summary>
        public EncodingType Encoding
        {
            get
            {
                return encodingType;
            }
            set
            {
                encodingType = value;
            }
        }

        /// <summary>
        /// ownerPtr is a window handle; 0 or less, like the default -1, means no owner and
        /// centering on the primary screen. Returns Cancel when the user cancels and throws
        /// ApplicationException when the dialog reports an error code.
        /// </summary>
        public DialogResult ShowDialog(int ownerPtr = -1)
        {
            OPENFILENAME ofn = new OPENFILENAME();

            ofn.lStructSize = Marshal.SizeOf(ofn);
            // Winforms-style '|' separators become the NULs the native field expects, and the
            // added NUL plus the marshaler's terminator end the list with two: "Text|*.txt"
            // becomes "Text\0*.txt\0\0".
            ofn.lpstrFilter = filter.Replace('|', '\0') + '\0';
            // The NUL padding gives the native code a writable buffer that the name box doesn't
            // show; nMaxFile must equal its length in characters.
            ofn.lpstrFile = fileName + new string('\0', 512);
            ofn.nMaxFile = ofn.lpstrFile.Length;
            ofn.lpstrFileTitle = Path.GetFileName(fileName) + new string(' ', 512);
            ofn.nMaxFileTitle = ofn.lpstrFileTitle.Length;
            ofn.lpstrTitle = "Save file as";
            ofn.lpstrDefExt = defaultExt;

            if (ownerPtr > 0)
            {
                ofn.hwndOwner = new IntPtr(ownerPtr);
                // Must be set before GetSaveFileName, since SetWindowPosition reads it during
                // WM_INITDIALOG.
                activeScreen = Screen.FromHandle(new IntPtr(ownerPtr));
            }
            else
            {
                activeScreen = Screen.PrimaryScreen;
            }

            // OFN_ENABLEHOOK makes the dialog call lpfnHook, and OFN_EXPLORER gives the hook the
            // Explorer-style messages HookProc expects. Each flag is a distinct bit, so adding
            // them equals OR as long as none repeats.
            ofn.Flags = OFN_ENABLEHOOK + OFN_EXPLORER + OFN_HIDEREADONLY +
                        OFN_NOTESTFILECREATE + OFN_OVERWRITEPROMPT + OFN_PATHMUSTEXIST;

            ofn.lpfnHook = new OFNHookProcDelegate(HookProc);
            // Non-NT platforms get a size without the trailing pvReserved, dwReserved and FlagsEx
            // fields, which take 12 bytes in a 32-bit layout.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                ofn.lStructSize = ofn.lStructSize - 12;

            if (!GetSaveFileName(ref ofn))
            {
                // An extended error of 0 means the user cancelled; any other code becomes an
                // exception.
                int errcode = CommDlgExtendedError();
                if (errcode != 0)
                    throw new ApplicationException("Couldn't show file open dialog - " +
                                                    errcode.ToString());
                return DialogResult.Cancel;
            }
            else
            {
                // Reads back the full path the dialog wrote into the buffer.
                fileName = ofn.lpstrFile;
                return DialogResult.OK;
            }
        }
        #endregion

        #region Unmanaged Code
        private const int OFN_ENABLEHOOK = 0x00000020;
        private const int OFN_EXPLORER = 0x00080000;
        private const int OFN_FILEMUSTEXIST = 0x00001000;
        private const int OFN_HIDEREADONLY = 0x00000004;
        private const int OFN_CREATEPROMPT = 0x00002000;
        private const int OFN_NOTESTFILECREATE = 0x00010000;
        private const int OFN_OVERWRITEPROMPT = 0x00000002;
        private const int OFN_PATHMUSTEXIST = 0x00000800;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int WM_INITDIALOG = 0x0110;
        private const int WM_DESTROY = 0x0002;
        private const int WM_SETFONT = 0x0030;
        private const int WM_GETFONT = 0x0031;
        private const int CBS_DROPDOWNLIST = 0x3;
        private const int CBS_HASSTRINGS = 0x200;
        private const int CB_ADDSTRING = 0x143;
        private const int CB_SETCURSEL = 0x014E;
        private const int CB_GETCURSEL = 0x147;
        private const UInt32 WS_VISIBLE = 0x10000000;
        private const UInt32 WS_CHILD = 0x40000000;
        private const UInt32 WS_TABSTOP = 0x00010000;
        private const int CDN_FILEOK = -606;
        private const int WM_NOTIFY = 0x004E;


        [StructLayout(LayoutKind.Sequential)]
        private struct NMHDR
        {
            public IntPtr HwndFrom;
            public IntPtr IdFrom;
            public int Code;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public Int32 X;
            public Int32 Y;
        }

        // Delegates
        delegate int OFNHookProcDelegate(int hdlg, int msg, int wParam, IntPtr lParam);
        #endregion

        #region Private
        /// <summary>
        /// Set during WM_INITDIALOG and read by the later hook messages; encodingType also backs
        /// the Encoding property.
        /// </summary>
        Int32 labelHandle;
        Int32 fontLabel;
        Int32 comboHandle;
        Int32 parent;
        EncodingType encodingType;
        Screen activeScreen;

        #endregion
    }
}
