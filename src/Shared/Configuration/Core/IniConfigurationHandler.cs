using System;
using System.Collections;
using System.Text;
using System.IO;

namespace Melradex.Shared.Configuration.Core
{
    /// <summary>
    /// Handles intools ini file operation. Reading and Writing ini values
    /// </summary>
    public sealed class IniConfigurationHandler
    {
        /// <summary>
        /// Only Category, NotACategory and Faulty come from IsLineACategoryDef; Comment, Empty, Ok
        /// and Faulty come from LineVerify.
        /// </summary>
        private enum LineType : int { NotACategory = 0, Category, Faulty, Comment, Empty, Ok };
        private static volatile IniConfigurationHandler instance;
        private static readonly object padlock = new object();

        private const string INI_FILE_NAME = "intools.ini";
        /// <summary>
        /// Section name maps to a SortedList of key to value; both levels hold upper-case keys, so
        /// iteration is alphabetical.
        /// </summary>
        private SortedList Categories = new SortedList();
        private bool errShowed = false;
        private string basePath = "";
        private string lastIniName = "";

        #region " Singleton Implementation"

        private IniConfigurationHandler()
        {
            ReadIni();
        }

        public static IniConfigurationHandler ConfigurationHandler
        {
            get
            {
                // Double-checked locking on a volatile field: the first caller builds the instance
                // and reads the file once.
                if (instance == null)
                {
                    lock (padlock)
                    {
                        if (instance == null)
                        {
                            instance = new IniConfigurationHandler();
                        }
                    }
                }

                return instance;
            }
        }

        #endregion // Singleton Implementation

        #region " ConfigurationHandler Public Members"

        /// <summary>
        /// Full Configuration File Path Information
        /// </summary>
        /// <returns>Full Path Info Like C:\path\intools.ini</returns>
        public string IniFilePath
        {
            // Once a file has been found its path is cached in basePath; until then each read
            // searches again.
            get { return string.IsNullOrEmpty(basePath) ? findIniInPath() : basePath; }
        }

        /// <summary>
        /// Add Category item (read an entire section into memory)
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        public bool AddCategory(string Name)
        {
            // Names are upper-cased before every check, so "Main" and "MAIN" are the same section;
            // a null name throws.
            Name = Name.ToUpper();

            // Empty or duplicate names are refused rather than merged.
            if (Name == "" | Categories.ContainsKey(Name) == true) return false;
            // Brackets or '=' in a section name would make the written file unreadable by
            // InterpretIni.
            if (Name.IndexOf('=') != -1 | Name.IndexOf('[') != -1 | Name.IndexOf(']') != -1) return false;

            Categories.Add(Name, new SortedList());
            return true;

        }

        /// <summary>
        /// Delete the requested Category
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        public bool DeleteCategory(string Name)
        {
            Name = Name.ToUpper();
            if (Name == "" | Categories.ContainsKey(Name) == false) return false;

            Categories.Remove(Name);
            return true;
        }

        /// <summary>
        /// Rename a Category
        /// </summary>
        /// <param name="Name">Current Name.</param>
        /// <param name="NewName">New Name.</param>
        /// <returns></returns>
        public bool RenameCategory(string Name, string NewName)
        {
            Name = Name.ToUpper();
            NewName = NewName.ToUpper();

            if (Name == "" | Categories.ContainsKey(Name) == false | NewName == "") return false;
            if (NewName.IndexOf('=') != -1 | NewName.IndexOf('[') != -1 | NewName.IndexOf(']') != -1) return false;
            // A section that already has the new name is not overwritten.
            if (Categories.ContainsKey(NewName)) return false;

            // The list is added under the new name before the old entry is removed.
            SortedList tmp = (SortedList)Categories[Name];
            Categories.Add(NewName, tmp);
            DeleteCategory(Name);

            return true;
        }

        /// <summary>
        /// Get A list of Categories in the Configuration File
        /// </summary>
        /// <returns></returns>
        public string[] GetCategories()
        {
            string[] Ret = new string[Categories.Count];
            IList tmp = Categories.GetKeyList();

            // i holds the count and x the position; keys come back in sorted order.
            for (int i = Categories.Count, x = 0; x < i; x++)
            {
                Ret[x] = tmp[x].ToString();
            }

            return Ret;
        }

        /// <summary>
        /// Get the Category Name using its Index number.
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        public string GetCategoryName(int Index)
        {
            if (Index < 0 | Index >= Categories.Count) return null;
            
            return Categories.GetKey(Index).ToString();
        }

        /// <summary>
        /// Add a Category value
        /// </summary>
        /// <param name="CategoryName"></param>
        /// <param name="Key"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public bool AddValue(string CategoryName, string Key, string Value)
        {
            CategoryName = CategoryName.ToUpper();
            Key = Key.ToUpper();
            // The password key keeps its value's case; every other value is stored upper-case.
            if (string.Compare(Key, "SECURITYSCHEMAPASSWORD") != 0)
            {
                Value = Value.ToUpper();
            }
            
            // These checks run after ToUpper, so a null category, key or value throws rather than
            // returning false.
            if (CategoryName == "" | Key == "") return false;
            // ';' and '#' are refused in keys because a line starting with them is read back as a
            // comment.
            if (Key.IndexOf('=') != -1 | Key.IndexOf('[') != -1 | Key.IndexOf(']') != -1 | Key.IndexOf(';') != -1 | Key.IndexOf('#') != -1) return false;
            if (Categories.ContainsKey(CategoryName) == false) return false;

            SortedList tmp = (SortedList)Categories[CategoryName];
            // An existing key is not overwritten; use ModifyValue for that.
            if (tmp.ContainsKey(Key)) return false;

            tmp.Add(Key, Value);
            return true;
        }

        /// <summary>
        /// Get a Category Value
        /// </summary>
        /// <param name="CategoryName"></param>
        /// <param name="Key"></param>
        /// <returns></returns>
        public string GetValue(string CategoryName, string Key)
        {
            CategoryName = CategoryName.ToUpper();
            Key = Key.ToUpper();
            if (CategoryName == "" | Key == "") return null;
            if (Categories.ContainsKey(CategoryName) == false) return null;

            SortedList tmp = (SortedList)Categories[CategoryName];
            if (tmp.ContainsKey(Key) == false) return null;

            return tmp[Key].ToString();
        }

        /// <summary>
        /// Get a Category Value
        /// </summary>
        /// <param name="CatIndex"></param>
        /// <param name="KeyIndex"></param>
        /// <returns></returns>
        public string GetValue(int CatIndex, int KeyIndex)
        {
            // Positions refer to sorted order and shift whenever a section or key is added or
            // removed.
            if (CatIndex < 0 | KeyIndex < 0 | CatIndex >= Categories.Count) return null;

            SortedList tmp = (SortedList)Categories.GetByIndex(CatIndex);
            if (KeyIndex >= tmp.Count) return null;

            return tmp.GetByIndex(KeyIndex).ToString();
        }

        /// <summary>
        /// Get a Key Name
        /// </summary>
        /// <param name="CatIndex"></param>
        /// <param name="KeyIndex"></param>
        /// <returns></returns>
        public string GetKeyName(int CatIndex, int KeyIndex)
        {
            if (CatIndex < 0 | KeyIndex < 0 | CatIndex >= Categories.Count) return null;

            SortedList tmp = (SortedList)Categories.GetByIndex(CatIndex);
            if (KeyIndex >= tmp.Count) return null;

            return tmp.GetKey(KeyIndex).ToString();
        }

        /// <summary>
        /// Delete a Category Value
        /// </summary>
        /// <param name="CategoryName"></param>
        /// <param name="Key"></param>
        /// <returns></returns>
        public bool DeleteValue(string CategoryName, string Key)
        {
            CategoryName = CategoryName.ToUpper();
            Key = Key.ToUpper();
            if (CategoryName == "" | Key == "") return false;
            if (Categories.ContainsKey(CategoryName) == false) return false;

            SortedList tmp = (SortedList)Categories[CategoryName];
            if (tmp.ContainsKey(Key) == false) return false;

            tmp.Remove(Key);
            return true;
        }

        /// <summary>
        /// Rename a Category Key
        /// </summary>
        /// <param name="CategoryName"></param>
        /// <param name="KeyName"></param>
        /// <param name="NewKeyName"></param>
        /// <returns></returns>
        public bool RenameKey(string CategoryName, string KeyName, string NewKeyName)
        {
            CategoryName = CategoryName.ToUpper();
            KeyName = KeyName.ToUpper();
            NewKeyName = NewKeyName.ToUpper();

            if (CategoryName == "" | KeyName == "" | NewKeyName == "") return false;
            if (Categories.ContainsKey(CategoryName) == false) return false;
            if (NewKeyName.IndexOf('=') != -1 | NewKeyName.IndexOf('[') != -1 | NewKeyName.IndexOf(']') != -1 | NewKeyName.IndexOf(';') != -1 | NewKeyName.IndexOf('#') != -1) return false;

            SortedList tmp = (SortedList)Categories[CategoryName];
            if (tmp.ContainsKey(KeyName) == false) return false;
            // Another key that already has the new name is not overwritten, and both keep their
            // values.
            if (NewKeyName != KeyName && tmp.ContainsKey(NewKeyName)) return false;
            // The value keeps its stored case; only the key name changes.
            Object Val = tmp[KeyName];

            tmp.Remove(KeyName);
            tmp.Add(NewKeyName, Val);

            return true;
        }

        /// <summary>
        /// Modify a Category's Key Value
        /// </summary>
        /// <param name="CategoryName"></param>
        /// <param name="KeyName"></param>
        /// <param name="NewValue"></param>
        /// <returns></returns>
        public bool ModifyValue(string CategoryName, string KeyName, string NewValue)
        {
            // Unlike AddValue, an empty new value is refused, so a key cannot be blanked through
            // this method.
            if (String.IsNullOrEmpty(CategoryName) || String.IsNullOrEmpty(KeyName) ||
                String.IsNullOrEmpty(NewValue))
            {
                return false;
            }
            CategoryName = CategoryName.ToUpper();
            KeyName = KeyName.ToUpper();
            if (string.Compare(KeyName, "SECURITYSCHEMAPASSWORD") != 0)
            {
                NewValue = NewValue.ToUpper();
            }

            if (Categories.ContainsKey(CategoryName) == false ) return false;

            SortedList tmp = (SortedList)Categories[CategoryName];
            if (tmp.ContainsKey(KeyName) == false) return false;

            tmp[KeyName] = NewValue;

            return true;
        }

        /// <summary>
        /// Get the Keys of a Category
        /// </summary>
        /// <param name="CategoryName"></param>
        /// <returns></returns>
        public string[] GetKeys(string CategoryName)
        {
            // Upper-cased like the other lookups; an unknown section gives an empty array, not
            // null.
            SortedList tmp = (SortedList)Categories[CategoryName.ToUpper()];
            if (tmp == null)
            {
                return new string[0];
            }
            int Count = tmp.Count;

            string[] Ret = new string[Count];
            IList list = tmp.GetKeyList();

            for (int x = 0; x < Count; x++)
            {
                Ret[x] = list[x].ToString();
            }

            return Ret;
        }

        /// <summary>
        /// Write the Whole configuration, as currently held by this handler, to file.
        /// Does not perform exposed method actions.
        /// </summary>
        /// <param name="comment"></param>
        /// <returns></returns>
        public bool WriteIni(string comment)
        {
            string Data = CreateData(BuildComment(comment));
            // Writes to the path found by the search, replacing the whole file; false if it cannot
            // be written.
            return this.WriteFile(findIniInPath(), Data);
        }

        /// <summary>
        /// Write the Whole configuration, as currently held by this handler, to file.
        /// Does not perform exposed method actions.
        /// (no comments will be written).
        /// </summary>
        /// <returns></returns>
        public bool WriteIni()
        {
            string Data = CreateData("");
            return this.WriteFile(findIniInPath(), Data);
        }

        #endregion // ConfigurationHandler Public Members

        #region " ConfigurationHandler Private Members"

        private string findIniInPath() 
        {   
            string debugInfo = "";
            // The search runs at most once: it stops after a file is found, and after one failure
            // errShowed blocks any retry.
            if ((!errShowed) && basePath == "" && !lastIniName.Equals(INI_FILE_NAME))
            {
                try
                {
                    debugInfo += Environment.NewLine + "Path: 'Current Directory'";
                    // The working folder is checked first, then each folder in the PATH variable
                    // in order; the first match wins.
                    if (File.Exists(INI_FILE_NAME))
                    {
                        debugInfo += Environment.NewLine + "\t intools.ini FOUND";
                        // A file in the working folder is kept as the bare name, so it stays
                        // relative to the current directory.
                        basePath = INI_FILE_NAME;
                        lastIniName = INI_FILE_NAME;
                    }
                    else
                    {
                        string[] paths = Environment.GetEnvironmentVariable("Path").Split(';');
                        foreach (string p in paths)
                        {
                            if (!p.Equals("")) 
                            { 
                                debugInfo += Environment.NewLine + "Path: " + p;
                                if (File.Exists(p + "\\" + INI_FILE_NAME))
                                {
                                    debugInfo += Environment.NewLine + "\t intools.ini FOUND";
                                    basePath = p + "\\" + INI_FILE_NAME;
                                    lastIniName = INI_FILE_NAME;
                                    break;
                                }
                            }
                        }
                    }

                    if (basePath == "")
                    {
                        // Thrown only to reach the catch below, which records the failure; callers
                        // then see an empty path.
                        throw new Exception("SmartPlant Instrumentation Rule Manager cannot find the intools.ini configuration file.");
                    }
                }
                catch
                {
                    if (!errShowed)
                    {
                        errShowed = true;
                    }
                }
            }            
            return this.basePath;
        }
    
    
        /// <summary>
        /// Write Data to a file
        /// </summary>
        /// <param name="Filename"></param>
        /// <param name="Data"></param>
        /// <returns></returns>
        private bool WriteFile(string Filename, string Data)
        {
            try
            {
                using (System.IO.FileStream fs = new System.IO.FileStream(Filename, System.IO.FileMode.Create))
                {
                    // FileMode.Create truncates the old file first, so a failure after this point
                    // can leave it empty.
                    if (fs.CanWrite == false) return false;

                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fs))
                    {
                        sw.Write(Data);
                        sw.Flush();
                    }
                }
                return true;
            }
            catch 
            {
                return false;
            }
        }
    
        /// <summary>
        /// Write Comment to the INI file.
        /// </summary>
        /// <param name="comment"></param>
        /// <returns></returns>
        private string BuildComment(string comment)
        {
            // Null is not caught here and throws in DivideToLines.
            if (comment == "") return "";

            string[] lines = this.DivideToLines(comment);
            string CommentData = "";

            foreach (string line in lines)
            {
                // Each comment line is prefixed "# " so LineVerify skips it on the next read.
                CommentData += "# " + line + "\r\n";
            }

            return CommentData;
        }


        /// <summary>
        /// Create the data from a Configuration.
        /// </summary>
        /// <param name="comment"></param>
        /// <returns></returns>
        private string CreateData(string comment = "")
        {

            int Cat = this.GetCategories().Length;
            int[] Keys = new int[Cat];
            string Data = comment;
            string[] tmp = new string[2];

            for (int i = 0; i < Cat; i++)
            {
                string catName = this.GetCategories()[i];
                Keys[i] = this.GetKeys(catName).Length;
            }

            for (int x = 0; x < Cat; x++)
            {
                // Each section is written as a blank line then "[NAME]"; with a comment, the first
                // section follows it directly.
                Data += "\r\n[" + this.GetCategoryName(x) + "]\r\n";

                for (int y = 0; y < Keys[x]; y++)
                {
                    tmp[0] = this.GetKeyName(x, y).ToUpper();
                    tmp[1] = this.GetValue(x, y);

                    // Values are upper-cased again on output, except the password; e.g. "Srv=abc"
                    // is written "SRV=ABC".
                    if (string.Compare(tmp[0], "SECURITYSCHEMAPASSWORD") != 0)
                    {
                        tmp[1] = tmp[1].ToUpper();
                    }

                    Data += tmp[0] + "=" + tmp[1] + "\r\n";
                }
            }

            return Data;
        }

        /// <summary>
        /// Interpret Data from File.
        /// </summary>
        private void ReadIni()
        {
            // A missing or unreadable file leaves the handler empty with no error.
            string Data = ReadFile(findIniInPath());
            if (Data == null) return;
            InterpretIni(Data);
        }

        /// <summary>
        /// Interpret Data from an INI File. All Data is processed and
        /// then sorter by Category->Key.
        /// </summary>
        /// <param name="Data"></param>
        private void InterpretIni(string Data)
        {
            string[] List = this.RemoveAndVerifyIni(this.DivideToLines(Data));
            if (List == null || List.Length == 0) return;
            // Key lines before any section header would have no section, so the whole file is
            // ignored unless it starts with one.
            if (this.IsLineACategoryDef(List[0]) != LineType.Category) return;

            string CurrentCategory = "";

            foreach (string line in List)
            {
                LineType Verify = this.IsLineACategoryDef(line);

                switch (Verify)
                {
                    case LineType.Category:
                        // Strips the outer brackets; "[ main ]" becomes "MAIN".
                        string Name = line.Substring(1, line.Length - 2).Trim().ToUpper();
                        this.AddCategory(Name);
                        CurrentCategory = Name;

                        break;

                    case LineType.NotACategory:
                        string[] KeyData = this.GetDataFromLine(line);
                        if (KeyData != null)
                        {
                            this.AddValue(CurrentCategory, KeyData[0], KeyData[1]);
                        }

                        break;

                    // Stops reading at the first bad header; sections already read are kept.
                    case LineType.Faulty:
                        // Something is wrong with this Ini! Do Not Continue!
                        return;
                }
            }
        }

        /// <summary>
        /// Read File from the Hard-drive into a String
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private string ReadFile(string filename)
        {
            if (!System.IO.File.Exists(filename)) return null;
            StringBuilder Data = new StringBuilder();

            try
            {
                using (System.IO.FileStream fs = new System.IO.FileStream(filename,
                    System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    if (fs.CanRead == false) return null;

                    using (System.IO.StreamReader sr = new System.IO.StreamReader(fs))
                    {
                        Data.Append(sr.ReadToEnd());
                    }
                }

                return Data.ToString();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        ///  Get Key and Data from a Line.
        /// </summary>
        /// <param name="Line"></param>
        /// <returns></returns>
        private string[] GetDataFromLine(string Line)
        {
            int EqIndex = 0;
            string originalLine = Line;

            Line = Line.ToUpper();
            // Splits at the first '=', so values may themselves contain '='; a line without '=' or
            // starting with one is skipped.
            EqIndex = Line.IndexOf("=", 0);
            if (EqIndex < 1) return null;

            // Eliminate unwanted characters from the line
            string tmpKey = Line.Substring(0, EqIndex).Trim().ToUpper();
            string Data;
            if (string.Compare(tmpKey, "SECURITYSCHEMAPASSWORD") != 0)
            {
                Data = Line.Substring(EqIndex + 1);
            }
            else
            {
                // The password value is taken from the line before upper-casing, keeping its
                // original case.
                Data = originalLine.Substring(EqIndex + 1);
            }

            // No Keys with Null... Remember that right?
            if (Data == null) Data = "";

            return new string[] { tmpKey, Data };
        }

        /// <summary>
        /// Return the Line Type
        /// </summary>
        /// <param name="Line"></param>
        /// <returns></returns>
        private LineType IsLineACategoryDef(string Line)
        {
            Line = Line.ToUpper();  
            
            // Lines shorter than three characters cannot be a header such as "[A]".
            if (Line.Length < 3) return LineType.NotACategory;

            if (Line.Substring(0, 1) == "[" & Line.Substring(Line.Length - 1, 1) == "]")
            {
                // A header holding '=' or extra brackets marks the whole file as faulty.
                if (Line.IndexOf("=") != -1) return LineType.Faulty;
                if (ContainsMoreThanOne(Line, '[') | ContainsMoreThanOne(Line, ']')) return LineType.Faulty;

                return LineType.Category;
            }
            else
            {
                return LineType.NotACategory;
            }
        }

        /// <summary>
        /// Divide the string using Multi-lines buffer into single-line based buffer
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        private string[] DivideToLines(string Data)
        {
            // One slot per character plus one is the most lines the text can split into.
            string[] temp = new string[Data.Length + 1];
            int tmpIndex = 0;
            int currentIndex = 0;

            // Divide to lines
            for (int i = 0; i < Data.Length; i++)
            {
                if (Data.ToCharArray(i, 1)[0] == '\n')
                {
                    // Drops the '\r' of a CRLF ending so Windows and Unix line breaks give the
                    // same lines.
                    int lineEnd = (i > tmpIndex && Data[i - 1] == '\r') ? i - 1 : i;
                    temp[currentIndex] = Data.Substring(tmpIndex, lineEnd - tmpIndex);
                    tmpIndex = i + 1;
                    currentIndex++;
                }
            }

	        // The text after the last '\n' is always a line; text ending in a newline gives a
	        // trailing empty line.
	        temp [currentIndex] = Data.Substring (tmpIndex, Data.Length - tmpIndex); 

            string[] Ret = new string[currentIndex + 1];

            for (int i = 0; i < currentIndex + 1; i++)
            {
                Ret[i] = temp[i];
            }

            return Ret;
        }

        /// <summary>
        /// Return true if Data contains more than one [verify]
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="verify"></param>
        /// <returns></returns>
        private bool ContainsMoreThanOne(string Data, char verify)
        {
            char[] Chars = Data.ToCharArray();
            int Counter = 0;

            foreach (char x in Chars)
            {
                if (x == verify) Counter++;
            }

            if (Counter > 1) return true;
            return false;
        }
        /// <summary>
        /// Find Type of Line in an Ini File.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        private LineType LineVerify(string line)
        {
            line = line.ToUpper();

            if (line == "") return LineType.Empty;
            // Lines starting with ';', '#' or '//' are comments; only the very start counts, so
            // leading spaces make a line data.
            if (line.IndexOf(";") == 0 | line.IndexOf("#") == 0 | line.IndexOf("//") == 0) return LineType.Comment;

            int Eq = line.IndexOf('=');

            if (Eq == 0) return LineType.Faulty;
            // Brackets, ';' or '#' before the '=' make the line faulty; lines with no '=' at all
            // pass as Ok.
            if (Eq != -1 && line.IndexOf('[', 0, Eq) != -1 |
                line.IndexOf(']', 0, Eq) != -1 |
                line.IndexOf(';', 0, Eq) != -1 |
                line.IndexOf('#', 0, Eq) != -1) return LineType.Faulty;

            return LineType.Ok;
        }

        /// <summary>
        /// Process Lines by first removing the comments and empty lines and then seperate
        /// into lines again.
        /// </summary>
        /// <param name="Lines"></param>
        /// <returns></returns>
        private string[] RemoveAndVerifyIni(string[] Lines)
        {
            string[] Temp = new string[Lines.Length];
            int ArrLength = 0;

            // Remove Unwanted Entries... Empty and comments
            foreach (string line in Lines)
            {
                switch (LineVerify(line))
                {
                    case LineType.Faulty:
                        // Faulty. Return Empty Array
                        return null;

                    case LineType.Empty:
                        continue;

                    case LineType.Comment:
                        continue;

                    case LineType.Ok:
                        // Add it to our array
                        Temp[ArrLength] = line;
                        ArrLength++;
                        continue;

                    default:
                        continue;
                }
            }

            // Return a proper sized array with all entries.
            string[] Ret = new string[ArrLength];

            for (int i = 0; i < ArrLength; i++)
            {
                Ret[i] = Temp[i];
            }

            return Ret;
        }

        #endregion // ConfigurationHandler Private Members

    }
}
