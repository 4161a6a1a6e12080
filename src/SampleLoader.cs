/*
 * Builds a table of code samples by walking the directory trees named on the command line, or the
 * working directory, and opens a chosen sample's project in a located IDE. The constructor reads
 * the switches into fields and into the nested VSEnvironment (IDE revision, alternate launchers).
 * It scans each path argument as soon as it is read, so a switch affects only the paths that
 * follow it. ProcessDirectory builds a SampleEntry for each directory and either merges it into
 * the DataTable through LoadSampleInTable or descends into subfolders. Launch hands a path to
 * VSEnvironment.RunDevenv, which may first call PrepEnv; for a solution with no project file
 * beside it, PrepEnv uses C1AssemblyList and AssemblyLocator to copy the newest matching
 * assemblies into the solution's Bin folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using Microsoft.Win32;

namespace SampleExplorer
{
    partial class SampleLoader
    {
        /// <summary>
        /// Language picked by the caller of Launch; it maps one-to-one onto VSEnvironment.Lang,
        /// whose member names devenvSelect matches against launcher file names.
        /// </summary>
        public enum Lang { CS, VB };
        
        #region Fields
        /// <summary>
        /// Form whose caption the constructor sets from -t or from the first scanned path.
        /// </summary>
        readonly MainRibbonForm _form;
        /// <summary>
        /// Created by the field initializer, before the constructor reads any switch, so its first
        /// search runs with the default revision (VS100). Each later -v or -a switch runs the
        /// search again. PrepEnv is handed over as the hook run before the IDE starts.
        /// </summary>
        readonly VSEnvironment vsEnv = new VSEnvironment(new PrepDevenvHandler(PrepEnv));
        /// <summary>
        /// Rows are found by their Name column, so two sample directories whose readme titles match
        /// are merged into one row instead of producing two.
        /// </summary>
        readonly DataTable _table;
        /// <summary>
        /// Set by -f; while null, ProcessDirectory builds a template from the IDE year instead.
        /// </summary>
        string _fileprojecttemplate;
        /// <summary>
        /// Set by -p; a comma- or semicolon-separated list that getPreferredFile uses to choose
        /// among several project files.
        /// </summary>
        string _preferences;

        /// <summary>
        /// Cleared by -ni; while true, SampleEntry stops before reading the readme when no
        /// screenshot.png is found, so that directory is not an entry.
        /// </summary>
        bool _imageRequired = true;
        #endregion

        /// <summary>
        /// Default title, replaced by the text that follows -t.
        /// </summary>
        string _title = "Product";
        public string Title 
        {
            get { return _title; }
        }

        /// <summary>
        /// Opens path in the launcher found by vsEnv. A message box appears when path is null, when
        /// no launcher was found, or when RunDevenv reports that Process.Start returned null.
        /// Exceptions thrown by Process.Start are not caught here.
        /// </summary>
        public void Launch(string path, Lang lang)
        {
            bool launchValid = false;
            if (path != null && vsEnv.RunValid)
            {
                // Maps the outer enum onto the nested one by name; RunDevenv needs
                // VSEnvironment.Lang.
                VSEnvironment.Lang vsLang = lang == Lang.CS ? VSEnvironment.Lang.CS : VSEnvironment.Lang.VB;
                launchValid = vsEnv.RunDevenv(path, vsLang);
            }
            if (!launchValid)
            {
                MessageBox.Show("Unable to Launch sample.");
            }
        }

        /// <summary>
        /// Reads the command-line arguments in order, starting at index 1 because index 0 is the
        /// program itself. Prefixes are tested with StartsWith, so -t, -v, -f, -p and -a take their
        /// value directly after the letters: -tCharts gives the title Charts. Any other argument is
        /// taken as a directory and scanned at once with the settings read so far. A -f placed
        /// after a path therefore does not apply to that path.
        /// </summary>
        public SampleLoader(MainRibbonForm form, DataTable table)
        {
            _form = form;
            _table = table;
            string[] args = Environment.GetCommandLineArgs();
            string initpath = null;
            for (int i = 1; i < args.Length; i++)
            {
                // -debug breaks into an attached debugger, or asks for one to be attached when
                // none is.
                if (args[i] == "-debug")
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    } 
                    else 
                    {
                        Debugger.Launch();
                    }
                }
                else if (args[i].StartsWith("-t"))
                {
                    // The caption set here is non-empty, so the fallback caption built from the
                    // path at the end does not apply.
                    _form.Text = "Samples of " + args[i].Substring(2);
                    _title = args[i].Substring(2);
                }
                else if (args[i].StartsWith("-v"))
                {
                    // vsrev is the text after -v. Every VSxx setter first clears all flags, so "7"
                    // leaves only VS71 set after its second assignment. "8" and "8.1" both select
                    // VS80. Revisions 9 to 15 match the bare number or any minor version, so
                    // "12.3" selects VS120. A value matching nothing, such as "13", leaves the
                    // flags as they were.
                    string vsrev = args[i].Substring(2);
                    switch (vsrev)
                    {
                        case "7.0":
                            vsEnv.VS70 = true;
                            break;
                        case "7.1":
                            vsEnv.VS71 = true;
                            break;
                        case "7":
                            vsEnv.VS70 = true;
                            vsEnv.VS71 = true;
                            break;
                        case "8":
                        case "8.1":
                            vsEnv.VS80 = true;
                            break;
                        default:
                            // Requiring an exact match or a following dot means "100" or "90" fall
                            // through every branch instead of being read as 10 or 9.
                            if (vsrev == "9" || vsrev.StartsWith("9."))
                                vsEnv.VS90 = true;
                            else if (vsrev == "10" || vsrev.StartsWith("10."))
                                vsEnv.VS100 = true;
                            else if (vsrev == "11" || vsrev.StartsWith("11."))
                                vsEnv.VS110 = true;
                            else if (vsrev == "12" || vsrev.StartsWith("12."))
                                vsEnv.VS120 = true;
                            else if (vsrev == "14" || vsrev.StartsWith("14."))
                                vsEnv.VS140 = true;
                            else if (vsrev == "15" || vsrev.StartsWith("15."))
                                vsEnv.VS150 = true;
                            break;
                    }
                }
                else if (args[i].StartsWith("-f"))
                {
                    // The template reaches every SampleEntry built after this point; a leading ^,
                    // or an ending of .sln or proj, changes how SampleEntry reads it.
                    _fileprojecttemplate = args[i].Substring(2);
                }
                else if (args[i].StartsWith("-p"))
                {
                    // Preferences apply only to directories scanned after this switch.
                    _preferences = args[i].Substring(2);
                }
                else if (args[i].StartsWith("-a"))
                {
                    // Setting AlternateDevenv runs the launcher search again, since this list can
                    // name an edition's registry key or replacement executables.
                    vsEnv.AlternateDevenv = args[i].Substring(2);
                }
                else if (args[i] == "-ni")  // no image
                {
                    // Affects only directories scanned after this switch.
                    _imageRequired = false;
                }
                else
                {
                    // The first path becomes initpath, which feeds the fallback caption; every
                    // path argument is still scanned.
                    if (initpath == null)
                    {
                        initpath = args[i];
                    }
                    ProcessDirectory(args[i]);
                }
            }
            // With no path argument the working directory is scanned, so launching from a samples
            // folder lists it.
            if (initpath == null)
            {
                initpath = System.IO.Directory.GetCurrentDirectory();
                ProcessDirectory(initpath);
            }
            // Fallback caption from the last path segment: initpath C:\Samples\Grid gives "Samples
            // of Grid". With no backslash, LastIndexOf returns -1 and the whole path is used.
            if (_form.Text == null || _form.Text.Length == 0)
            {
                _form.Text = "Samples of " + initpath.Substring(initpath.LastIndexOf('\\') + 1);
            }
        }

        /// <summary>
        /// Adds one row per distinct sample name, or merges into the row already there, so the C#
        /// and VB variants of a sample found in separate directories share one row. Single quotes
        /// in the name are doubled to form a valid DataTable.Select string literal, and a null name
        /// is looked up as the empty string.
        /// </summary>
        private void LoadSampleInTable(SampleEntry se)
        {
            DataRow[] data = _table.Select("Name = '" + (se.ProjName ?? "").Replace("'", "''") + "'");
            string language = "";

            // One file can count as both languages: a .sln is tested for .cs and for .vb files
            // anywhere under its folder, so a single entry can produce "C#/VB.NET".
            bool vb = isVB(se.ProjFile);
            bool cs = isCSharp(se.ProjFile);
            string vbfile = "";
            string csfile = "";
            if (cs)
            {
                language = "C#";
                csfile = se.ProjFile;
            }
            if (vb)
            {
                if (language != "") language += "/";
                language += "VB.NET";
                vbfile = se.ProjFile;
            }
            // The values are positional, so the table's columns must come in this order: name,
            // language text, "Yes" or empty for the screenshot, VB flag, CS flag, readme, image,
            // VB project path, C# project path.
            if (data.Length == 0)
            {
                _table.Rows.Add(new object[] { se.ProjName, language, (se.ScreenShot != null) ? "Yes" : "", vb, cs, se.ReadmeText, se.ScreenShot, vbfile, csfile });
            }
            else
            {
                // The existing readme and screenshot are kept; the new entry fills them in only
                // when the row has none. A missing screenshot shows up in the row as DBNull, not
                // null.
                string sreadme = data[0]["Readme"] as string;
                if (String.IsNullOrEmpty(sreadme))
                {
                    data[0]["Readme"] = se.ReadmeText;
                }
                if (data[0]["Screenshot"] is System.DBNull && se.ScreenShot != null)
                {
                    data[0]["Screenshot"] = se.ScreenShot;
                    data[0]["HasScreenshot"] = "Yes";
                }
                // Language is rebuilt by appending. A stored "C#" merged with a VB entry becomes
                // "C#/" and then "C#/VB.NET". When nothing new is added, the trailing slash is
                // trimmed below, so "C#/" returns to "C#".
                language = data[0]["Language"] as string;
                if (language != "") language += "/";
                if (cs)
                {
                    if (language.Contains("C#") == false)
                    {
                        language += "C#";
                    }
                    // The newer entry's project path replaces the stored path for that language.
                    data[0]["CS"] = cs;
                    data[0]["CSProjFile"] = csfile;
                }
                if (vb)
                {
                    if (language.Contains("VB.NET") == false)
                    {
                        language += "VB.NET";
                    }
                    data[0]["VB"] = vb;
                    data[0]["VBProjFile"] = vbfile;
                }
                if (language.EndsWith("/"))
                {
                    language = language.Substring(0, language.Length - 1);
                }
                data[0]["Language"] = language;
            }

        }

        /// <summary>
        /// Treats dirpath as a sample when SampleEntry read a readme there. Otherwise it descends
        /// into each subfolder, so the search stops going deeper once it reaches a sample
        /// directory. A folder that cannot be listed, for example because access is denied or it is
        /// missing, gives no subfolders and is skipped.
        /// </summary>
        private void ProcessDirectory(string dirpath)
        {
            SampleEntry se = null;
            // IdeVersion caches its first non-null answer inside vsEnv, so a -v switch after the
            // first scanned path does not change the year used for later paths.
            string ideVersion = vsEnv.IdeVersion;
            if (_fileprojecttemplate != null)
            {
                se = new SampleEntry(dirpath, ideVersion, _fileprojecttemplate, _preferences, _imageRequired);
            }
            else
            {
                // The default template is *<year>*, for example *2010*; SampleEntry appends
                // .csproj, .vbproj or .sln to it. When IdeVersion is null the template holds
                // asterisks only.
                se = new SampleEntry(dirpath, ideVersion, "*" + ideVersion + "*", _preferences, _imageRequired);
            }
            if (se != null && se.IsEntry)
            {
                LoadSampleInTable(se);
            }
            else
            {
                // search directories 
                string[] dlist = null;

                try
                {
                    dlist = System.IO.Directory.GetDirectories(dirpath);
                }
                catch
                {
                    dlist = null;
                }
                if (dlist != null && dlist.Length > 0)
                {
                    foreach (string dname in dlist)
                    {
                        ProcessDirectory(dname);
                    }
                }
            }
        }

        /// <summary>
        /// Gathers the top-level files matching each semicolon-separated pattern and sorts them by
        /// file name. When nothing matches, the last GetFiles result, an empty array, is returned.
        /// A file matching two patterns is listed twice.
        /// </summary>
        private static FileInfo[] GetSortedFileInfo(DirectoryInfo di, string fileTemplate)
        {
            string[] templates = fileTemplate.Split(new char[] { ';' });
            FileInfo[] ret_val = null;
            List<FileInfo> sorted_fi = new List<FileInfo>();

            foreach (string template in templates)
            {
                ret_val = di.GetFiles(template, SearchOption.TopDirectoryOnly);
                if (ret_val != null && ret_val.Length > 0)
                {
                    sorted_fi.AddRange(ret_val);
                }
            }
            if (sorted_fi.Count > 0)
            {
                ret_val = sorted_fi.ToArray();
                string[] filelist = new string[ret_val.Length];
                for (int i = 0; i < ret_val.Length; i++ )
                {
                    filelist[i] = ret_val[i].Name;
                }
            
                // Sorts the FileInfo array in step with its name keys, so the two arrays stay
                // paired.
                Array.Sort(filelist, ret_val);
            }
            return ret_val;
        }

        /// <summary>
        /// Runs just before the IDE starts, given the path to open and a revision code. It acts
        /// only for codes "80" to "120" and for a .sln whose own folder holds no .csproj or
        /// .vbproj. In that case it gathers the assembly names with the "C1." prefix from every
        /// .aspx below the folder, from licenses.licx and from web.config, resolves their files and
        /// dependencies, and copies them into the solution's Bin folder.
        /// </summary>
        private static void PrepEnv(string fpath, string vsRev)
        {
            if (vsRev == "80" || vsRev == "90" || vsRev == "100" || vsRev == "110" ||vsRev == "120")
            {
                if (fpath.ToLower().EndsWith(".sln"))
                {
                    FileInfo fi = new FileInfo(fpath);
                    DirectoryInfo di = fi.Directory;
                    // Only the solution's own folder is searched for project files; the .aspx
                    // search below covers all subfolders.
                    FileInfo[] projs = GetSortedFileInfo(di, "*.csproj;*.vbproj");
                    if (projs == null || projs.Length == 0)
                    {
                        projs = di.GetFiles("*.aspx", SearchOption.AllDirectories);
                        if (projs != null && projs.Length > 0)
                        {
                            SampleLoader.C1AssemblyList ald = new C1AssemblyList();
                            ald.LoadAspx(projs);
                            ald.LoadLicx(fi.DirectoryName + "\\licenses.licx");
                            ald.LoadWebConfig(fi.DirectoryName + "\\web.config");
                            // Nothing is resolved and no Bin folder is created unless at least one
                            // assembly name was found.
                            if (ald.Count > 0)
                            {
                                ald.GetSources(vsRev);
                                ald.SaveToBin(fi.DirectoryName + "\\Bin");
                            }
                        }
                    }
                }
            }
        }
 
        /// <summary>
        /// A file counts as C# when it is a .csproj, when it is a .sln with any .cs file anywhere
        /// below its folder, or when its lower-cased path contains a \cs\ segment. For a .sln the
        /// folder test alone decides, and an error while listing gives false. The tests use the
        /// lower-cased path, so .CSPROJ matches too.
        /// </summary>
        private bool isCSharp(string projfile)
        {
            if (projfile != null)
            {
                if (projfile.ToLower().EndsWith(".csproj")) return true;
                if (projfile.ToLower().EndsWith(".sln"))
                {
                    try
                    {
                        string proj_dir = System.IO.Directory.GetParent(projfile).FullName;
                        string[] csfile = System.IO.Directory.GetFiles(proj_dir, "*.cs", System.IO.SearchOption.AllDirectories);
                        return (csfile != null && csfile.Length > 0);
                    }
                    catch
                    {
                        return false;
                    }
                }
                if (projfile.ToLower().Contains("\\cs\\")) return true;
            }
            return false;
        }

        /// <summary>
        /// Same tests as isCSharp with .vbproj, .vb and \vb\; both can be true for the same .sln.
        /// </summary>
        private bool isVB(string projfile)
        {
            if (projfile != null)
            {
                if (projfile.ToLower().EndsWith(".vbproj")) return true;
                if (projfile.ToLower().EndsWith(".sln"))
                {
                    try
                    {
                        string proj_dir = System.IO.Directory.GetParent(projfile).FullName;
                        string[] vbfile = System.IO.Directory.GetFiles(proj_dir, "*.vb", System.IO.SearchOption.AllDirectories);
                        return (vbfile != null && vbfile.Length > 0);
                    }
                    catch
                    {
                        return false;
                    }
                }
                if (projfile.ToLower().Contains("\\vb\\")) return true;
            }
            return false;
        }

        /// <summary>
        /// Display item holding text plus the C# and VB indices; -1 means that variant is absent.
        /// ToString appends a tag for each present variant: text "Grid" with csrow 3 and vbrow -1
        /// shows "Grid (CS)", and with both set it shows "Grid (CS) (VB)".
        /// </summary>
        public class ListLine
        {
            public string text = "";
            public int csrow = -1;
            public int vbrow = -1;

            public ListLine(string txt)
            {
                text = txt;
            }

            public override string ToString()
            {
                string ret_str = text;
                if (csrow >= 0)
                {
                    ret_str += " (CS)";
                }
                if (vbrow >= 0)
                {
                    ret_str += " (VB)";
                }
                return ret_str;
            }
        }

        /// <summary>
        /// Makes the protected WndProc callable, so a caller can run a window message (msg, wParam,
        /// lParam) through the panel's handler synchronously, without going through the message
        /// queue.
        /// </summary>
        internal class C1TableLayoutPanel : TableLayoutPanel
        {
            public void SendMessage(int msg, int wparm, int lparm)
            {
                Message m = new Message();
                m.LParam = (IntPtr)lparm;
                m.WParam = (IntPtr)wparm;
                m.Msg = msg;
                this.WndProc(ref m);
            }
        }

        #region VSEnvironment
        /// <summary>
        /// Holds the selected IDE revision as flags, together with the launcher found for it. Every
        /// flag setter clears all flags, sets its own, and runs _setenv again, so the last -v
        /// switch wins and _devenv always matches the current flags and alternate list. _devenv is
        /// a devenv.exe path, a semicolon-joined list of alternate executables, "shell", or null
        /// when nothing was found.
        /// </summary>
        private class VSEnvironment
        {
            public enum Lang { CS, VB };

            /// <summary>
            /// Called by _prepDevEnv just before the IDE starts; when it is null nothing is
            /// prepared.
            /// </summary>
            public SampleLoader.PrepDevenvHandler PrepDevenv;

            /// <summary>
            /// Raw -a value. It serves both as an edition hint, tested by substrings such as
            /// "vcsexpress", and as a list of executable names appended to the IDE folder.
            /// </summary>
            private string _altdevenv;
            private string _devenv;
            /// <summary>
            /// Year string cached on the first non-null IdeVersion read and never cleared
            /// afterwards.
            /// </summary>
            private string _ideversion;
            #region fields
            private bool _vs70;
            private bool _vs71;
            private bool _vs80;
            private bool _vs90;
            /// <summary>
            /// VS100 is the revision in effect when no -v switch is given.
            /// </summary>
            private bool _vs100 = true;
            private bool _vs110;
            private bool _vs120;
            private bool _vs140;
            private bool _vs150;
            #endregion

            /// <summary>
            /// Passes the code of the first set flag, checked from oldest to newest ("70", "71" …
            /// "120"), to the hook. VS140 and VS150 have no code here, so the hook is not called
            /// for them.
            /// </summary>
            private void _prepDevEnv(string arg)
            {
                if (PrepDevenv != null)
                {
                    string vsArg = null;
                    if (_vs70) vsArg = "70";
                    else if (_vs71) vsArg = "71";
                    else if (_vs80) vsArg = "80";
                    else if (_vs90) vsArg = "90";
                    else if (_vs100) vsArg = "100";
                    else if (_vs110) vsArg = "110";
                    else if (_vs120) vsArg = "120";

                    if (vsArg != null)
                    {
                        PrepDevenv(arg, vsArg);
                    }
                }
            }

            /// <summary>
            /// Both constructors search at once with the default flags, so RunValid is meaningful
            /// even when no switch is given.
            /// </summary>
            public VSEnvironment()
            {
                _setenv();
            }

            /// <summary>
            /// The search runs before the handler is stored; _setenv does not use it.
            /// </summary>
            public VSEnvironment(PrepDevenvHandler pdh)
            {
                _setenv();
                PrepDevenv = pdh;
            }

            /// <summary>
            /// Setting this runs the search again, because the list can supply an edition's
            /// registry key or replacement executable names.
            /// </summary>
            public string AlternateDevenv
            {
                get { return _altdevenv; }
                set
                {
                    _altdevenv = value;
                    _setenv();
                }
            }

            /// <summary>
            /// Reads the InstallDir string under HKLM\keypath. It returns null when the key or
            /// value is missing or the value is not a string. The registry view is that of the
            /// running process, so callers insert Wow6432Node themselves in a 64-bit process.
            /// </summary>
            private string GetInstallDir(string keypath)
            {
                string dirpath = null;
                using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey(keypath))
                {
                    if (regkey != null)
                    {
                        dirpath = regkey.GetValue("InstallDir") as string;
                    }
                }
                return dirpath;
            }

            /// <summary>
            /// Returns the devenv.exe path for the selected revision and sets dirpath to its IDE
            /// folder, with a trailing backslash when dirpath is set. The order of attempts is: the
            /// VSnnCOMNTOOLS environment variable, then InstallDir under the
            /// VisualStudio\&lt;rev&gt; registry key, then the edition keys named in the alternate
            /// list. VS150 alone goes through GetVs2017InstallDir and returns early when that
            /// succeeds.
            /// </summary>
            private string _getVisualStudioInstallDir(out string dirpath)
            {
                dirpath = null;
                string vsrev = null;
                // vsrev is assigned in sequence, and the if/else chain below overrides it whenever
                // _vs100, _vs90, _vs80, _vs71 or _vs70 is set. With VS150, vsrev stays null when
                // GetVs2017InstallDir finds nothing.
                if (_vs120) vsrev = "12.0";
                if (_vs110) vsrev = "11.0";
                if (_vs140) vsrev = "14.0"; // VS2015
                if (_vs100)
                {
                    vsrev = "10.0";
                }
                else if (_vs90)
                {
                    vsrev = "9.0";
                }
                else if (_vs80)
                {
                    vsrev = "8.0";
                }
                else if (_vs71)
                {
                    vsrev = "7.1";
                }
                else if (_vs70)
                {
                    vsrev = "7.0";
                }
                else if (_vs150)
                {
                    string vs2017Path = GetVs2017InstallDir(out dirpath);
                    if (dirpath != null)
                    {
                        return vs2017Path;
                    }
                }
                string devPath = null;
                if (vsrev != null)
                {
                    // Builds the tools variable name from the revision: "10.0" gives
                    // VS100COMNTOOLS and "7.1" gives VS71COMNTOOLS, while "7.0" turns into "70"
                    // and then "", giving VSCOMNTOOLS.
                    string commToolsEnvVar = "VS" + vsrev.Replace(".", "").Replace("70", "") + "COMNTOOLS";
                    dirpath = System.Environment.GetEnvironmentVariable(commToolsEnvVar);
                    if (dirpath != null)
                    {
                        // Variable values may be quoted or padded, so quotes and spaces are
                        // trimmed.
                        dirpath = dirpath.Trim(" \"".ToCharArray());
                    }
                    // Only a value ending in \tools\ is used. Cutting the last six characters
                    // keeps the backslash before Tools, so C:\VS\Common7\Tools\ becomes
                    // C:\VS\Common7\IDE\ and devenv.exe is appended.
                    if (dirpath != null && dirpath.ToLower().EndsWith("\\tools\\"))
                    {
                        dirpath = dirpath.Substring(0, dirpath.Length - 6) + "IDE\\";
                        devPath = dirpath + "devenv.exe";
                    }
                }
                if (devPath == null)
                {
                    // Registry fallback; a 64-bit process reads the 32-bit view under Wow6432Node.
                    string keypath = "SOFTWARE\\Microsoft\\";
                    if (IntPtr.Size == 8)
                    {
                        keypath = keypath.Replace("SOFTWARE", "SOFTWARE\\Wow6432Node");
                    }
                    dirpath = GetInstallDir(keypath + "VisualStudio\\" + vsrev);
                    if (dirpath != null)
                    {
                        devPath = System.IO.Path.Combine(dirpath, "devenv.exe");
                    }
                    // Edition keys are tried only when the main key gives no folder and -a was
                    // given, chosen by substrings of the lower-cased list, with the first hit
                    // winning. "vwdexpress" contains "wdexpress", so a VWDExpress name also
                    // triggers the WDExpress lookup, which is tried first.
                    if (devPath == null && _altdevenv != null)
                    {
                        string altdev = _altdevenv.ToLower();
                        // Revisions 11 and 12 know the WDExpress, VWDExpress and VSWinExpress
                        // keys; revisions 9 and 10 know VCSExpress and VBExpress.
                        if (_vs110 || _vs120)
                        {
                            if (altdev.Contains("wdexpress"))
                            {
                                dirpath = GetInstallDir(keypath + "WDExpress\\" + vsrev);
                                if (dirpath != null)
                                {
                                    devPath = System.IO.Path.Combine(dirpath, "devenv.exe");
                                }
                            }
                            if (devPath == null && altdev.Contains("vwdexpress"))
                            {
                                dirpath = GetInstallDir(keypath + "VWDExpress\\" + vsrev);
                                if (dirpath != null)
                                {
                                    devPath = System.IO.Path.Combine(dirpath, "devenv.exe");
                                }
                            }
                            if (devPath == null && altdev.Contains("vswinexpress"))
                            {
                                dirpath = GetInstallDir(keypath + "VSWinExpress\\" + vsrev);
                                if (dirpath != null)
                                {
                                    devPath = System.IO.Path.Combine(dirpath, "devenv.exe");
                                }
                            }
                        }
                        else if (_vs100 || _vs90)
                        {
                            if (altdev.Contains("vcsexpress"))
                            {
                                dirpath = GetInstallDir(keypath + "VCSExpress\\" + vsrev);
                                if (dirpath != null)
                                {
                                    devPath = System.IO.Path.Combine(dirpath, "devenv.exe");
                                }
                            }
                            if (devPath == null && altdev.Contains("vbexpress"))
                            {
                                dirpath = GetInstallDir(keypath + "VBExpress\\" + vsrev);
                                if (dirpath != null)
                                {
                                    devPath = System.IO.Path.Combine(dirpath, "devenv.exe");
                                }
                            }
                        }
                    }
                }
                // The trailing backslash matters because _setenv appends alternate executable
                // names straight onto dirpath.
                if (dirpath != null && dirpath.EndsWith("\\") == false) dirpath = dirpath + "\\";
                return devPath;
            }

            /// <summary>
            /// Reads the "15.0" value under VisualStudio\SxS\VS7 and returns
            /// &lt;value&gt;\Common7\IDE\devenv.exe, with dirpath set to the IDE folder. A missing
            /// key or value throws inside the try; the exception is swallowed, and null is returned
            /// with dirpath null.
            /// </summary>
            private string GetVs2017InstallDir(out string dirpath)
            {
                dirpath = null;
                string keypath = "SOFTWARE\\Microsoft";
                keypath = IntPtr.Size == 8 ? keypath.Replace("SOFTWARE", "SOFTWARE\\Wow6432Node") : keypath;
                keypath += "\\VisualStudio";
                try
                {
                    using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey(keypath + "\\SxS\\VS7", false))
                    {
                        string vsInstallDir = regkey.GetValue("15.0").ToString();
                        dirpath = System.IO.Path.Combine(vsInstallDir, "Common7\\IDE\\");
                    }
                }
                catch (Exception) { }

                if (string.IsNullOrEmpty(dirpath))
                {
                    return null;
                }

                return System.IO.Path.Combine(dirpath, "devenv.exe");
            }

            /// <summary>
            /// Finds the launcher for the current flags. When a devenv path came back but no file
            /// exists there, each comma- or semicolon-separated alternate name is appended to the
            /// IDE folder and kept if that file exists; "shell" is always kept. Kept entries are
            /// joined with ";", so -aVCSExpress.exe;shell with only VCSExpress.exe present gives
            /// "&lt;IDE folder&gt;VCSExpress.exe;shell". When no path came back at all, the
            /// alternate list is not tried and _devenv stays null.
            /// </summary>
            public void _setenv()
            {
                string vsInstallPath = null;
                _devenv = _getVisualStudioInstallDir(out vsInstallPath);
                if (_devenv != null && File.Exists(_devenv) == false)
                {
                    _devenv = null;
                    if (_altdevenv != null)
                    {
                        string[] altdevlist = _altdevenv.Split(",;".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        foreach (string altdev in altdevlist)
                        {
                            string actualDev = vsInstallPath + altdev;
                            if (File.Exists(actualDev) || altdev == "shell")
                            {
                                if (_devenv == null)
                                {
                                    _devenv = (altdev == "shell") ? altdev : actualDev;
                                }
                                else
                                {
                                    _devenv = _devenv + ";" + ((altdev == "shell") ? altdev : actualDev);
                                }
                            }
                        }
                    }
                }

            }

            #region public interface
            /// <summary>
            /// Runs the prep hook, then starts the chosen executable with arg wrapped in double
            /// quotes. When the choice is "shell", arg itself is started, so the file's associated
            /// program opens it and no prep runs. Returns false only when no launcher is known or
            /// Process.Start returned null.
            /// </summary>
            public bool RunDevenv(string arg, Lang lang)
            {
                Process ret_proc = null;
                if (_devenv != null)
                {
                    string devProg = devenvSelect(_devenv, lang);
                    if (devProg != "shell")
                    {
                        _prepDevEnv(arg);
                        ret_proc = Process.Start(devProg, "\"" + arg + "\"");
                    }
                    else
                    {
                        ret_proc = Process.Start(arg);
                    }
                }
                return (ret_proc != null);
            }

            /// <summary>
            /// Chooses one entry from a semicolon-joined alternate list, only for revisions 9 and
            /// 10 and only when the value is not a single devenv.exe path. The first entry whose
            /// file name contains "CS" or "VB" (from lang, ignoring case) wins:
            /// "...\VCSExpress.exe;...\VBExpress.exe" with Lang.VB gives the VBExpress entry. With
            /// no match the result is "shell"; a single-entry value is returned as it is.
            /// </summary>
            private string devenvSelect(string devString, Lang lang)
            {
                string ret_str = devString;
                if (ret_str != "shell")
                {
                    if (_vs90 || _vs100)
                    {
                        if (!ret_str.EndsWith("\\devenv.exe") && _altdevenv != null)
                        {
                            string[] devSplit = ret_str.Split(";".ToCharArray());
                            if (devSplit != null && devSplit.Length > 1)
                            {
                                ret_str = "shell";
                                foreach (String dev in devSplit)
                                {
                                    string sname = Path.GetFileName(dev);
                                    if (sname.IndexOf(lang.ToString(), 0, StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        ret_str = dev;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                }
                return ret_str;
            }

            /// <summary>
            /// Maps the selected flag to a year: VS120 gives "2013" and VS80 gives "2005". The
            /// if/else chain overrides the first two assignments when one of its own flags is set.
            /// VS140, VS150 or no flag leave the result null, and a null is not cached, so it is
            /// worked out again on each read.
            /// </summary>
            public string IdeVersion
            {
                get
                {
                    if (_ideversion == null)
                    {
                        if (_vs120)
                            _ideversion = "2013";
                        if (_vs110)
                            _ideversion = "2012";
                        if (_vs100)
                        {
                            _ideversion = "2010";
                        }
                        else if (_vs90)
                        {
                            _ideversion = "2008";
                        }
                        else if (_vs80)
                        {
                            _ideversion = "2005";
                        }
                        else if (_vs71)
                        {
                            _ideversion = "2003";
                        }
                        else if (_vs70)
                        {
                            _ideversion = "2002";
                        }
                    }
                    return _ideversion;
                }
            }

            /// <summary>
            /// Clears every revision flag; it does not run the search again or clear the cached
            /// IdeVersion.
            /// </summary>
            public void resetVSAll()
            {
                _vs120 = _vs110 = _vs100 = _vs90 = _vs80 = _vs70 = _vs71 = _vs140 = _vs150 = false;
            }

            /// <summary>
            /// Each setter makes its flag the only one set, or leaves none when given false, then
            /// refreshes _devenv, in the order reset, assign, search.
            /// </summary>
            public bool VS70
            {
                set { resetVSAll(); _vs70 = value; _setenv(); }
                get { return (_vs70); }
            }

            public bool VS71
            {
                set { resetVSAll(); _vs71 = value; _setenv(); }
                get { return (_vs71); }
            }


            public bool VS80
            {
                set { resetVSAll(); _vs80 = value; _setenv(); }
                get { return (_vs80); }
            }

            public bool VS90
            {
                set { resetVSAll(); _vs90 = value; _setenv(); }
                get { return (_vs90); }
            }

            public bool VS100
            {
                set { resetVSAll(); _vs100 = value; _setenv(); }
                get { return (_vs100); }
            }

            public bool VS110
            {
                set { resetVSAll(); _vs110 = value; _setenv(); }
                get { return _vs110; }
            }

            public bool VS120
            {
                set { resetVSAll(); _vs120 = value; _setenv(); }
                get { return _vs120; }
            }

            public bool VS140
            {
                set { resetVSAll(); _vs140 = value; _setenv(); }
                get { return _vs140; }
            }

            public bool VS150
            {
                set { resetVSAll(); _vs150 = value; _setenv(); }
                get { return _vs150; }
            }

            /// <summary>
            /// True when a launcher was found: a devenv path, an alternate list, or "shell".
            /// </summary>
            public bool RunValid
            {
                get { return (_devenv != null); }
            }
            #endregion
        }
        #endregion

        #region C1AssemblyList
        /// <summary>
        /// Collects assembly names with the "C1." prefix from a solution's .aspx pages,
        /// licenses.licx and web.config, keyed by upper-cased name. It then resolves each name to a
        /// file and to its references, and copies the files into a Bin folder. Call the Load
        /// methods first, then GetSources, then SaveToBin: GetSources fills in the Path that
        /// SaveToBin copies from. A static table shared by all instances caches resolved entries,
        /// so later solutions reuse their paths and reference lists.
        /// </summary>
        public class C1AssemblyList 
        {
            public const string C1Start = "C1.";

            #region internal c1AssemblyInfo definition
            /// <summary>
            /// An assembly name as first seen, its resolved Path ("" or null when not found), and
            /// the upper-cased names of its references with the "C1." prefix. References is null
            /// while not yet inspected and an empty array once inspected with none.
            /// </summary>
            public class c1AssemblyInfo
            {
                private string _asmName;
                private string _asmPath;
                private string[] _references;

                public c1AssemblyInfo(string asmName)
                {
                    _asmName = asmName;
                }

                public string Name
                {
                    get { return _asmName; }
                    set { _asmName = value; }
                }

                public string Path
                {
                    get { return _asmPath; }
                    set { _asmPath = value; }
                }

                public string[] References
                {
                    get { return _references; }
                    set { _references = value; }
                }
            }
            #endregion

            /// <summary>
            /// Static cache keyed by upper-cased name, created by the first constructor call and
            /// kept for the life of the process.
            /// </summary>
            private static Hashtable globalAssemblyList;
            /// <summary>
            /// Per-solution set keyed by upper-cased name, so "c1.Example" and "C1.EXAMPLE" fold
            /// into one entry that keeps the spelling seen first.
            /// </summary>
            private Hashtable localAssemblyList = new Hashtable();

            public C1AssemblyList()
            {
                if (globalAssemblyList == null)
                {
                    globalAssemblyList = new Hashtable();
                }
            }

            /// <summary>
            /// Reads each page line by line, up to a line starting with &lt;html, and looks at
            /// directives beginning with &lt;%@ that contain Assembly=. From Assembly= on, the text
            /// is split at =, quotes, spaces, tabs, line breaks and commas, so the second piece is
            /// the name: Assembly="C1.Example, Version=1.0" yields C1.Example. Lines are trimmed
            /// first, so indented directives still count.
            /// </summary>
            public void LoadAspx(FileInfo[] fis)
            {
                foreach (FileInfo fi in fis)
                {
                    StreamReader sr = fi.OpenText();
                    bool scanLine = true;
                    while (!sr.EndOfStream && scanLine)
                    {
                        string rline = sr.ReadLine();
                        if (rline != null)
                        {
                            rline = rline.Trim();
                        }
                        if (rline.Length > 0)
                        {
                            if (rline[0] == '<' && rline.StartsWith("<html"))
                            {
                                scanLine = false;
                            }
                            else if (rline[0] == '<' && rline.StartsWith("<%@"))
                            {
                                int k = rline.IndexOf("Assembly=", 0, StringComparison.OrdinalIgnoreCase);
                                if (k >= 0)
                                {
                                    rline = rline.Substring(k);
                                    string[] rarr = rline.Split("=\" \t\r\n,".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                    if (rarr.Length > 1 && rarr[1].StartsWith(C1Start, StringComparison.OrdinalIgnoreCase))
                                    {
                                        string upper_rarr = rarr[1].ToUpper();
                                        if (!localAssemblyList.ContainsKey(upper_rarr))
                                        {
                                            localAssemblyList.Add(upper_rarr, new c1AssemblyInfo(rarr[1]));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    sr.Close();
                }
            }

            /// <summary>
            /// Splits each line starting with "C1." at commas and spaces and takes the second piece
            /// as the assembly name: "C1.Example.Control, C1.Example" gives C1.Example. The second
            /// piece is added whatever its prefix; a missing file adds nothing.
            /// </summary>
            public void LoadLicx(string licxPath)
            {
                if (File.Exists(licxPath))
                {
                    StreamReader sr = File.OpenText(licxPath);
                    if (sr != null)
                    {
                        while (!sr.EndOfStream)
                        {
                            string rline = sr.ReadLine();
                            if (rline != null && rline.Length > 0 && rline.StartsWith(C1Start, StringComparison.OrdinalIgnoreCase))
                            {
                                string[] licxVals = rline.Split(", ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                if (licxVals.Length > 1)
                                {
                                    string upper_licxVal = licxVals[1].ToUpper();
                                    if (!localAssemblyList.ContainsKey(upper_licxVal))
                                    {
                                        localAssemblyList.Add(upper_licxVal, new c1AssemblyInfo(licxVals[1]));
                                    }
                                }
                            }
                        }
                        sr.Close();
                    }
                }
            }

            /// <summary>
            /// Loads web.config with no XmlResolver, so external resources are not fetched. Only
            /// when there is exactly one appSettings element does it join the values of every add
            /// child that has exactly two attributes and a key starting with
            /// SampleExplorerAssemblies. The joined text is split at ";" with empty pieces dropped,
            /// so values "A;B" and "C" give A, B and C. Returns null when nothing matched; parse
            /// errors reach the caller.
            /// </summary>
            private string[] GetSampleExplorerAssemblies(string fname)
            {
                string[] ret_vals = null;
                if (fname != null)
                {
                    // see if this is us, and if so get the added bits out of web.config
                    System.Xml.XmlDocument xmlD = new System.Xml.XmlDocument();
                    xmlD.XmlResolver = null;
                    xmlD.Load(fname);

                    System.Xml.XmlNodeList nodelist = xmlD.GetElementsByTagName("appSettings");
                    if (nodelist.Count == 1 && nodelist[0].HasChildNodes)
                    {
                        nodelist = nodelist[0].ChildNodes;
                        System.Text.StringBuilder sb = new StringBuilder();
                        foreach (System.Xml.XmlNode curNode in nodelist)
                        {
                            if (curNode.Name == "add" && curNode.Attributes.Count == 2)
                            {
                                System.Xml.XmlAttribute curAttrib = curNode.Attributes["key"];
                                if (curAttrib != null && curAttrib.Value.StartsWith("SampleExplorerAssemblies"))
                                {
                                    curAttrib = curNode.Attributes["value"];
                                    if (curAttrib != null)
                                    {
                                        string asmList = curAttrib.Value;
                                        if (asmList != null && asmList.Length > 0)
                                        {
                                            if (sb.Length > 0)
                                            {
                                                sb.Append(";");
                                            }
                                            sb.Append(asmList);
                                        }
                                    }

                                }
                            }
                        }
                        if (sb.Length > 0)
                        {
                            ret_vals = sb.ToString().Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        }
                    }
                }
                return ret_vals;
            }

            /// <summary>
            /// Any exception while reading or parsing is swallowed and leaves the set unchanged.
            /// Names from web.config are added whatever their prefix.
            /// </summary>
            public void LoadWebConfig(string webconfigPath)
            {
                if (File.Exists(webconfigPath))
                {
                    string[] asmList = null;
                    try
                    {
                        asmList = GetSampleExplorerAssemblies(webconfigPath);
                    }
                    catch
                    {
                        asmList = null;
                    }
                    if (asmList != null && asmList.Length > 0)
                    {
                        foreach (string asmName in asmList)
                        {
                            string upper_name = asmName.ToUpper();
                            if (!localAssemblyList.ContainsKey(upper_name))
                            {
                                localAssemblyList.Add(upper_name, new c1AssemblyInfo(asmName));
                            }
                        }
                    }
                }
            }
    
            public int Count
            {
                get { return localAssemblyList.Count; }
            }

            /// <summary>
            /// One pass over a snapshot of the local entries. An entry not yet inspected asks the
            /// proxy for its reference names with the "C1." prefix, as one semicolon-joined string,
            /// and records them upper-cased. Each missing reference is added, from the global cache
            /// when present, otherwise as a new entry whose path is located and which also goes
            /// into the cache. An entry already inspected adds back its recorded references.
            /// Returns true when anything was added.
            /// </summary>
            private bool _resolvingReferences(AssemblyByProxy asmByProxy, string vsRev)
            {
                bool addedNew = false;
                // Values are copied to an array because the loop adds to localAssemblyList, and
                // adding to a Hashtable while enumerating it throws.
                Object[] c1list = new Object[localAssemblyList.Values.Count];
                localAssemblyList.Values.CopyTo(c1list, 0);
                foreach (object curObj in c1list)
                {
                    c1AssemblyInfo c1ai = curObj as c1AssemblyInfo;
                    if (c1ai != null)
                    {
                        if (c1ai.References == null)
                        {
                            string asmRefs = asmByProxy.GetAssemblyReferenceNames(c1ai.Path, C1Start, false);
                            if (asmRefs != null && asmRefs.Length > 0)
                            {
                                string[] asmReferences = asmRefs.Split(';');
                                string[] newReferences = new string[asmReferences.Length];
                                c1ai.References = newReferences;
                                for (int i = 0; i < asmReferences.Length; i++)
                                {
                                    string upper_ref = asmReferences[i].ToUpper();
                                    newReferences[i] = upper_ref;
                                    if (!localAssemblyList.ContainsKey(upper_ref))
                                    {
                                        if (globalAssemblyList.ContainsKey(upper_ref))
                                        {
                                            localAssemblyList[upper_ref] = globalAssemblyList[upper_ref];
                                            addedNew = true;
                                        }
                                        else
                                        {
                                            c1AssemblyInfo c1ref = new c1AssemblyInfo(asmReferences[i]);
                                            c1ref.Path = GetAssemblyPath(c1ref.Name, vsRev);
                                            localAssemblyList.Add(upper_ref, c1ref);
                                            // modifyng the globalAssemblyList here in the loop on the
                                            // localassemblyList probably isn't such a great idea, but
                                            // we will not add dependencies more than once here because of this
                                            globalAssemblyList.Add(upper_ref, c1ref);
                                            addedNew = true;
                                        }
                                    }
                                }
                            }
                            // An entry with no references gets an empty array, so the next pass
                            // does not inspect it again.
                            if (c1ai.References == null)
                            {
                                c1ai.References = new string[0];
                            }
                        }
                        else if (c1ai.References.Length > 0)
                        {
                            foreach (string asmName in c1ai.References)
                            {
                                if (localAssemblyList.ContainsKey(asmName) == false)
                                {
                                    // Looks up each recorded name in the global cache, where the
                                    // branch above stores every reference it creates.
                                    localAssemblyList.Add(asmName, globalAssemblyList[asmName]);
                                    addedNew = true;
                                }
                            }
                        }
                    }
                }
                return addedNew;
            }

            /// <summary>
            /// First makes each local entry share the cached object for its name, or locates its
            /// file for vsRev and caches it. It then runs reference passes until one adds nothing,
            /// so the set ends up holding every reference reachable through the proxy. A second
            /// solution naming the same assembly skips both the path search and the inspection.
            /// </summary>
            public void GetSources(string vsRev)
            {
                // Keys are copied first because the loop replaces values in the table.
                Object[] key_list = new Object[localAssemblyList.Keys.Count];
                localAssemblyList.Keys.CopyTo(key_list, 0);
                foreach (Object key in key_list)
                {
                    c1AssemblyInfo c1ai = localAssemblyList[key] as c1AssemblyInfo;
                    if (c1ai != null)
                    {
                        if (globalAssemblyList.ContainsKey(key))
                        {
                            localAssemblyList[key] = globalAssemblyList[key];
                        }
                        else
                        {
                            c1ai.Path = GetAssemblyPath(c1ai.Name, vsRev);
                            globalAssemblyList.Add(key, c1ai);
                        }
                    }
                }

                using (AssemblyByProxy asmByProxy = new AssemblyByProxy())
                {
                    while (_resolvingReferences(asmByProxy, vsRev))
                    {
                    }
                }

            }

            private Version _getVersionInfo(string fn)
            {
                Version rver = null;

                if (File.Exists(fn))
                {
                    FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(fn);
                    rver = new Version(fvi.FileMajorPart, fvi.FileMinorPart, fvi.FileBuildPart, fvi.FilePrivatePart);
                }
                else
                {
                    rver = new Version(0, 0, 0, 0);
                }

                return rver;
            }

            private void doAssemblyFileCopy(string source, string dest)
            {
                if (File.Exists(source))
                {
                    bool copyAssembly = true;
                    if (File.Exists(dest))
                    {
                        Version source_ver = _getVersionInfo(source);
                        Version dest_ver = _getVersionInfo(dest);
                        copyAssembly = (source_ver > dest_ver || (source_ver == dest_ver && File.GetLastWriteTime(source) > File.GetLastWriteTime(dest)));
                    }
                    if (copyAssembly)
                    {
                        File.Copy(source, dest, true);
                    }
                }

            }

            /// <summary>
            /// Creates the Bin folder when needed and copies each entry with a non-empty Path into
            /// it, keeping the file name. C:\Lib\C1.Example.dll goes to
            /// &lt;binPath&gt;\C1.Example.dll, because the substring from the last backslash
            /// includes that backslash.
            /// </summary>
            public void SaveToBin(string binPath)
            {
                if (localAssemblyList.Count > 0)
                {
                    if (Directory.Exists(binPath) == false)
                    {
                        Directory.CreateDirectory(binPath);
                    }
                    foreach (Object key in localAssemblyList.Keys)
                    {
                        c1AssemblyInfo c1ai = localAssemblyList[key] as c1AssemblyInfo;
                        if (c1ai != null)
                        {
                            string path = c1ai.Path;
                            if (path != null && path.Length > 0)
                            {
                                doAssemblyFileCopy(path, binPath + path.Substring(path.LastIndexOf("\\")));
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// One locator shared by every list; a static field initializer builds it, so its
            /// registry folder lists are read once, no later than the first use of this class.
            /// </summary>
            static SampleLoader.AssemblyLocator asmLocator = new AssemblyLocator("C1.*.dll");
            /// <summary>
            /// Delegates to the shared locator; it returns "" when no file is found.
            /// </summary>
            private string GetAssemblyPath(string asmName, string vsRev)
            {
                return asmLocator.GetAssemblyPath(asmName, vsRev);
            }
        }
        #endregion

        #region AssemblyLocator
        public partial class AssemblyLocator
        {
            /// <summary>
            /// Each array holds the folders registered for one IDE generation under the HKLM
            /// AssemblyFolders or AssemblyFoldersEx keys. GetAssemblyPath searches the chosen
            /// revision's array and every older one.
            /// </summary>
            private string[] vs70;
            private string[] vs71;
            private string[] vs80;
            private string[] vs90;
            private string[] vs100;
            private string[] vs110;
            private string[] vs120;

            /// <summary>
            /// One candidate file with its version and write time. IsGreater ranks by version first
            /// and by later write time on a tie, so a candidate equal on both does not replace the
            /// current best.
            /// </summary>
            private class asmdata
            {
                private string _path;
                private Version _version;
                private DateTime _ftime = DateTime.MinValue;

                public asmdata(string path, Version v, DateTime ftime)
                {
                    _path = path;
                    _version = v;
                    _ftime = ftime;
                }

                public bool IsGreater(asmdata other)
                {
                    return (Version > other.Version || (Version == other.Version && _ftime > other._ftime));
                }

                public string Path
                {
                    get { return _path; }
                }
                public Version Version
                {
                    get { return _version; }
                }
                public DateTime FileTime
                {
                    get { return _ftime; }
                }
            }

            private string _fileFilter;
            /// <summary>
            /// Returns the folders registered under an HKLM key, read through _getKeyDirs. A 64-bit
            /// process also reads the Wow6432Node copy and merges the two lists lower-cased,
            /// without duplicates, native entries first. When only one view exists, its list is
            /// returned with its case unchanged. Null when neither key exists.
            /// </summary>
            private string[] GetKeyDirectories(string asmFolder)
            {
                string[] keyDirs = null;
                RegistryKey rkey = Registry.LocalMachine.OpenSubKey(asmFolder);
                if (rkey != null)
                {
                    keyDirs = _getKeyDirs(rkey);
                    rkey.Close();
                    rkey = null;
                }
                if (IntPtr.Size == 8)
                {
                    string wowAsmFolder = asmFolder.Replace("SOFTWARE", "SOFTWARE\\Wow6432Node");
                    string[] wowDirs = null;
                    rkey = Registry.LocalMachine.OpenSubKey(wowAsmFolder);
                    if (rkey != null)
                    {
                        wowDirs = _getKeyDirs(rkey);
                        rkey.Close();
                        rkey = null;
                    }
                    if (keyDirs == null)
                    {
                        keyDirs = wowDirs;
                    }
                    else if (wowDirs != null)
                    {
                        List<string> ndList = new List<string>();
                        foreach (string asmDir in keyDirs)
                        {
                            string lowerDir = asmDir.ToLower();
                            if (ndList.Contains(lowerDir) == false)
                            {
                                ndList.Add(lowerDir);
                            }
                        }
                        foreach (string asmDir in wowDirs)
                        {
                            string lowerDir = asmDir.ToLower();
                            if (ndList.Contains(lowerDir) == false)
                            {
                                ndList.Add(lowerDir);
                            }
                        }
                        keyDirs = ndList.ToArray();
                    }
                }
                return keyDirs;
            }

            /// <summary>
            /// Fills in the AssemblyFoldersEx key for each framework version, so v4.0 gives
            /// SOFTWARE\Microsoft\.NETFramework\v4.0\AssemblyFoldersEx, and joins their folders in
            /// key order, skipping exact (case-sensitive) duplicates. It returns an empty array
            /// rather than null.
            /// </summary>
            private string[] GetMultipleKeyDirectories(string[] versionKeys)
            {
                List<string> retList = new List<string>();
                string asmFolder = @"SOFTWARE\Microsoft\.NETFramework\!!keyval!!\AssemblyFoldersEx";

                foreach (string versionKey in versionKeys)
                {
                    string[] keyDirs = GetKeyDirectories(asmFolder.Replace("!!keyval!!", versionKey));
                    if (keyDirs != null && keyDirs.Length > 0)
                    {
                        foreach (string keyDir in keyDirs)
                        {
                            if (retList.Contains(keyDir) == false)
                            {
                                retList.Add(keyDir);
                            }
                        }
                    }
                }
                return retList.ToArray();
            }

            /// <summary>
            /// Reads each generation's folder list that is still null. Later generations cover the
            /// framework keys of earlier ones: vs120 adds v4.5.50709 to the keys of vs100. With no
            /// registry data, vs70, vs71 and vs80 stay null while the others become empty arrays.
            /// </summary>
            private void _init()
            {
                if (vs70 == null)
                {
                    vs70 = GetKeyDirectories(@"SOFTWARE\Microsoft\.NETFramework\AssemblyFolders");
                }
                if (vs71 == null)
                {
                    vs71 = GetKeyDirectories(@"SOFTWARE\Microsoft\VisualStudio\7.1\AssemblyFolders");
                }
                if (vs80 == null)
                {
                    vs80 = GetKeyDirectories(@"SOFTWARE\Microsoft\.NETFramework\v2.0.50727\AssemblyFoldersEx");
                }
                if (vs90 == null)
                {
                    vs90 = GetMultipleKeyDirectories(new string[] { "v2.0.50727", "v3.0" });
                }
                if (vs100 == null)
                {
                    vs100 = GetMultipleKeyDirectories(new string[] { "v2.0.50727", "v3.0", "v4.0", "v4.0.30319" });
                }
                if (vs110 == null)
                {
                    vs110 = GetMultipleKeyDirectories(new string[] { "v2.0.50727", "v3.0", "v4.0", "v4.0.30319" });
                }
                if (vs120 == null)
                {
                    vs120 = GetMultipleKeyDirectories(new string[] { "v2.0.50727", "v3.0", "v4.0", "v4.0.30319", "v4.5.50709" });
                }
            }

            public AssemblyLocator()
            {
                _init();
            }

            public AssemblyLocator(string fileFilter)
            {
                _fileFilter = fileFilter;
                _init();
            }

            /// <summary>
            /// Setting the filter drops every cached folder list. Only the constructors call _init,
            /// so GetAssemblyPath skips all generations until the lists are read again.
            /// </summary>
            public string FileFilter
            {
                get { return _fileFilter; }
                set
                {
                    vs70 = vs71 = vs80 = vs90 = vs100 = vs110 = vs120 = null;
                    _fileFilter = value;
                }
            }

            /// <summary>
            /// Probes each folder for &lt;folder&gt;&lt;asmName&gt;.dll, so folder strings must end
            /// with a separator. A found file is recorded with its version and write time, keyed by
            /// the upper-cased full path, so a folder listed under several generations counts once.
            /// </summary>
            private void _getPaths(string asmName, string[] dirList, Hashtable pathTable)
            {
                if (asmName == null || dirList == null || dirList.Length == 0 || pathTable == null)
                {
                    return;
                }

                foreach (string ddir in dirList)
                {
                    string ppath = ddir + asmName + ".dll";
                    if (File.Exists(ppath))
                    {
                        FileVersionInfo fi = FileVersionInfo.GetVersionInfo(ppath);
                        Version ver = null;
                        if (fi == null)
                        {
                            ver = new Version(0, 0, 0, 0);
                        }
                        else
                        {
                            ver = new Version(fi.FileMajorPart, fi.FileMinorPart, fi.FileBuildPart, fi.FilePrivatePart);
                        }
                        string upPath = ppath.ToUpper();
                        if (!pathTable.ContainsKey(upPath))
                        {
                            pathTable.Add(upPath, new asmdata(ppath, ver, File.GetLastWriteTime(ppath)));
                        }
                    }
                }
            }

            /// <summary>
            /// Gathers candidates from the folder lists of vsRev and of every older generation;
            /// "100" searches vs100, vs90, vs80, vs71 and vs70. It returns the path with the
            /// highest file version, or with the latest write time on a tie. The result is "" when
            /// nothing is found or vsRev is unknown, and null for an empty name.
            /// </summary>
            public string GetAssemblyPath(string asmName, string vsRev)
            {
                if (asmName == null || asmName.Length == 0)
                {
                    return null;
                }
                string ret_path = "";
                Hashtable pathTable = new Hashtable();
                // put in all the lists that apply (assume that there is hiearchy from the most recent down)
                if (vsRev == "120" && vs120 != null)
                {
                    _getPaths(asmName, vs120, pathTable);
                }

                if (vsRev == "110" || vsRev == "120")
                {
                    if (vs110 != null)
                    {
                        _getPaths(asmName, vs110, pathTable);
                    }
                }
                if (vsRev == "100" || vsRev == "110" || vsRev == "120")
                {
                    if (vs100 != null)
                    {
                        _getPaths(asmName, vs100, pathTable);
                    }
                }
                if (vsRev == "90" || vsRev == "100" || vsRev == "110" || vsRev == "120")
                {
                    if (vs90 != null)
                    {
                        _getPaths(asmName, vs90, pathTable);
                    }
                }
                if (vsRev == "80" || vsRev == "90" || vsRev == "100" || vsRev == "110" || vsRev == "120")
                {
                    if (vs80 != null)
                    {
                        _getPaths(asmName, vs80, pathTable);
                    }
                }
                if (vsRev == "71" || vsRev == "80" || vsRev == "90" || vsRev == "100" || vsRev == "110" || vsRev == "120")
                {
                    if (vs71 != null)
                    {
                        _getPaths(asmName, vs71, pathTable);
                    }
                }
                if (vsRev == "70" || vsRev == "71" || vsRev == "80" || vsRev == "90" || vsRev == "100" || vsRev == "110" || vsRev == "120")
                {
                    if (vs70 != null)
                    {
                        _getPaths(asmName, vs70, pathTable);
                    }
                }
                if (pathTable.Count > 0)
                {
                    asmdata compdata = null;
                    // Hashtable order is unspecified, so among candidates equal in both version
                    // and time, which one is returned can vary.
                    foreach (asmdata thisdata in pathTable.Values)
                    {
                        if (compdata == null || thisdata.IsGreater(compdata))
                        {
                            compdata = thisdata;
                        }
                    }
                    if (compdata != null)
                    {
                        ret_path = compdata.Path;
                    }
                }
                return ret_path;
            }

        }
        #endregion

        #region SampleEntry

        /* SampleLoader expects the sample tree to be structured as follows:
         * 
         *      Root Directory contains Directories with Samples
         *      Samples are Directories with the following:
         *          A project file (.csproj, .vbproj or .sln) is required
         *          - use projectName.sln or the use IdeVersion string matching sln 
         *          - with project template -f string argument
         *          screenshot.png is required unless the -ni option is given
         *          Readme.txt is required and is markup
         * 
         *      Markup for ReadMe.txt 
         *          
         *         first line is the project Title, text starts at the third line

                      Details are marked by <code></code> and <pre></pre>

         * */
        private class SampleEntry
        {
            /// <summary>
            /// Null unless a readme.txt was read, and IsEntry tests only this, so every early
            /// return in the constructor leaves the directory as a non-entry.
            /// </summary>
            private string readme;
            /// <summary>
            /// Chosen project or solution path; null when no candidate matched.
            /// </summary>
            private string projfile;
            /// <summary>
            /// Trimmed first line of the readme; LoadSampleInTable groups rows by it.
            /// </summary>
            private string projname;
            private string ideVersion;
            /// <summary>
            /// Null when no screenshot.png was found or when the file could not be loaded as an
            /// image.
            /// </summary>
            private Image screenshot;
            /// <summary>
            /// Expands semicolon-separated patterns at the top level of dirpath. A plain pattern
            /// adds its matches; a pattern starting with ~ removes its matches from what was
            /// gathered so far, so "*.csproj;~*Old*" keeps every .csproj without Old in its name.
            /// Returns sorted paths, or null when nothing matched or any I/O call threw.
            /// </summary>
            private string[] _filelist(string dirpath, string tmplt)
            {
                string[] ret_list = null;
                string[] tmplts = tmplt.Split(new char[] { ';' });
                try
                {
                    List<string> rlist = new List<string>();
                    
                    foreach (string tt in tmplts)
                    {
                        if (tt.StartsWith("~"))
                        {
                            if (rlist != null && rlist.Count > 0)
                            {
                                ret_list = Directory.GetFiles(dirpath, tt.Substring(1));
                                if (ret_list != null && ret_list.Length > 0)
                                {
                                    foreach (string removeFile in ret_list)
                                    {
                                        if (rlist.Contains(removeFile))
                                        {
                                            rlist.Remove(removeFile);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            ret_list = Directory.GetFiles(dirpath, tt);
                            if (ret_list != null && ret_list.Length > 0)
                            {
                                rlist.AddRange(ret_list);
                            }
                        }
                    }
                    if (rlist.Count > 0)
                    {
                        if (rlist.Count > 1)
                        {
                            for (int i = 0; i < rlist.Count; i++)
                            {
                                string thisfile = rlist[i];
                                if ((thisfile.EndsWith(".csproj", StringComparison.OrdinalIgnoreCase) || thisfile.EndsWith(".vbproj", StringComparison.OrdinalIgnoreCase)))
                                {
                                    // Drops a project that has a same-named solution in the list:
                                    // cutting the six letters csproj or vbproj from Demo.csproj
                                    // leaves "Demo.", so Demo.sln is looked for. The index steps
                                    // back to stay on the next item.
                                    if (rlist.IndexOf(thisfile.Substring(0, thisfile.Length - 6) + "sln") > -1)
                                    {
                                        rlist.RemoveAt(i);
                                        i--;
                                    }
                                }
                            }
                        }
                        ret_list = rlist.ToArray();
                        Array.Sort(ret_list);
                    }
                    else
                    {
                        ret_list = null;
                    }
                }
                catch
                {
                    ret_list = null;
                }
                return ret_list;
            }

            /// <summary>
            /// Removes from files the paths matched by tmplt, walking both sorted arrays in step;
            /// it expects every filtered path to appear in files in the same order. Null when files
            /// is null or when every file matches; files is returned unchanged when nothing
            /// matches. [A, B, C] filtered by [B] gives [A, C].
            /// </summary>
            private string[] _filterlist(string[] files, string dirpath, string tmplt)
            {
                if (files == null) return (null);
                string[] filtered = _filelist(dirpath, tmplt);
                if (filtered != null && filtered.Length > 0)
                {
                    if (filtered.Length == files.Length) return (null);
                    string[] ret_list = new string[files.Length - filtered.Length];
                    int j = 0;
                    int k = 0;
                    int n = 0;
                    while (j < filtered.Length && k < files.Length && n < ret_list.Length)
                    {
                        if (files[k] == filtered[j])
                        {
                            j++;
                            k++;
                        }
                        else
                        {
                            ret_list[n++] = files[k++];
                        }
                    }
                    while (k < files.Length && n < ret_list.Length)
                    {
                        ret_list[n++] = files[k++];
                    }
                    return (ret_list);
                }
                return (files);
            }

            /// <summary>
            /// Picks one project or solution in dirpath, then loads screenshot.png and readme.txt,
            /// either of which may be found in a subfolder. A template ending in .sln or proj is
            /// used as given. Any other template is tried as &lt;template&gt;.csproj and
            /// &lt;template&gt;.vbproj first, then as &lt;template&gt;.sln when those give nothing.
            /// </summary>
            public SampleEntry(string dirpath, string IDEVersion, string fileroottemplate, string preferences, bool imageRequired)
            {
                string[] projfiles = null;
                string projfileroot = null;
                this.projfile = null;
                ideVersion = IDEVersion;
                bool fileRootSpecified = false;
                // A leading ^ turns the template into "*" and keeps the rest as a root; files
                // matching the root are then removed through _filterlist. ^Demo gathers every
                // .csproj and .vbproj, then removes Demo.csproj and Demo.vbproj.
                if (fileroottemplate[0] == '^')
                {
                    projfileroot = fileroottemplate.Substring(1);
                    fileRootSpecified = true;
                    fileroottemplate = "*";
                }
                if (fileroottemplate.ToLower().EndsWith(".sln") || fileroottemplate.ToLower().EndsWith("proj"))
                {
                    // special cases
                    projfiles = _filelist(dirpath, fileroottemplate);
                    if (fileRootSpecified)
                    {
                        projfiles = _filterlist(projfiles, dirpath, projfileroot + "*");
                    }
                }
                else
                {
                    projfiles = _filelist(dirpath, fileroottemplate + ".csproj;" + fileroottemplate + ".vbproj");
                    if (fileRootSpecified)
                    {
                        projfiles = _filterlist(projfiles, dirpath, projfileroot + ".csproj;" + projfileroot + ".vbproj");
                    }
                    if (projfiles == null || projfiles.Length < 1)
                    {
                        projfiles = _filelist(dirpath, fileroottemplate + ".sln");
                        if (fileRootSpecified)
                        {
                            projfiles = _filterlist(projfiles, dirpath, projfileroot + ".sln");
                        }
                    }
                }
                // No candidate: return before any other file is read, so IsEntry is false.
                if (projfiles == null) return;
                // With several candidates, the attempts go in this order: paths containing the IDE
                // year; then paths containing each earlier year, counting down; then preferences
                // applied to paths without "200" or "201"; then the first sorted path.
                if (projfiles.Length == 1)
                {
                    this.projfile = projfiles[0];
                }
                else
                {
                    // use the preferences to decide file to open
                    string[] matchFiles = getMatchingFiles(projfiles, ideVersion);
                    if (matchFiles != null && matchFiles.Length > 0)
                    {
                        if (matchFiles.Length == 1)
                        {
                            this.projfile = matchFiles[0];
                        }
                        else
                        {
                            getPreferredFile(matchFiles, preferences, ref this.projfile);
                        }
                    }
                    if (this.projfile == null)
                    {
                        // Counts down from the year below ideVersion. "2010" tries 2009, then
                        // 2008, and so on, with 2004 as the last try, because the loop test runs
                        // before the decrement. A null or non-numeric ideVersion gives 0 and skips
                        // the loop.
                        int vsrev = 0;
                        if (Int32.TryParse(ideVersion, out vsrev) == false) vsrev = 0;
                        while (vsrev >= 2005 && vsrev < 2020)
                        {
                            vsrev--;
                            string fverstring = vsrev.ToString();
                            string[] fitlist = getMatchingFiles(projfiles, fverstring);
                            if (fitlist != null && fitlist.Length > 0)
                            {
                                if (fitlist.Length == 1)
                                {
                                    this.projfile = fitlist[0];
                                }
                                else
                                {
                                    getPreferredFile(fitlist, preferences, ref this.projfile);
                                }
                            }
                            if (this.projfile != null) break;
                        }
                    }
                    if (this.projfile == null)
                    {
                        List<string> storeProjFile = new List<string>();
                        for (int i = 0; i < projfiles.Length; i++)
                        {
                            string sfile = projfiles[i];
                            // Paths containing "200" or "201" look year-tagged and are left out;
                            // if that removes everything, the full list is kept. The test is on
                            // the full path, so a folder name holding those digits excludes every
                            // file in it.
                            if (!sfile.Contains("200") && !sfile.Contains("201"))
                            {
                                storeProjFile.Add(sfile);
                            }
                        }
                        if (storeProjFile.Count > 0)
                        {
                            projfiles = storeProjFile.ToArray();
                        }
                    }
                    if (this.projfile == null)
                    {
                        getPreferredFile(projfiles, preferences, ref this.projfile);
                    }
                }
                // Counts as found even when the image fails to load, so a damaged screenshot does
                // not stop the entry when the image is required.
                string fn = getSubfile(dirpath + "\\screenshot.png");
                if (fn != null)
                {
                    Image tscreenshot = null;
                    try
                    {
                        tscreenshot = Image.FromFile(fn);
                    }
                    catch
                    {
                        tscreenshot = null;
                    }
                    this.screenshot = tscreenshot;
                }
                else
                {
                    // No image and -ni not given: return before the readme so this directory is
                    // not an entry.
                    if (imageRequired) return;
                }
                // The first line is the sample name, the second is skipped, and the text from the
                // third line on is reflowed. Consecutive lines that don't start with a space are
                // joined into one paragraph with single spaces. Blank lines, lines starting with a
                // space, and every line inside <code> or <pre> keep their own line breaks. With
                // one or two lines the readme text is just the name.
                fn = getSubfile(dirpath + "\\readme.txt");
                if (fn != null)
                {
                    string[] lines = File.ReadAllLines(fn);
                    if (lines.Length > 0)
                    {
                        this.projname = lines[0].Trim();
                        if (lines.Length <= 2)
                        {
                            this.readme = this.projname;
                        }
                        else
                        {
                            StringBuilder sb = new StringBuilder();
                            bool startLine = true;
                            bool pre_code = false;
                            bool pre_pre = false;
                            for (int i = 2; i < lines.Length; i++)
                            {
                                // remove trailing blanks
                                string ln = lines[i].TrimEnd(new char[0]);
                                // An opening tag is removed, starts a preformatted block and
                                // closes any paragraph in progress; a line holding only the tag
                                // adds nothing more.
                                if (ln.IndexOf("<code>") >= 0)
                                {
                                    ln = ln.Replace("<code>", "");
                                    pre_code = true;
                                    if (!startLine) sb.AppendLine();
                                    if (ln.Trim().Length == 0) continue;
                                }
                                if (ln.IndexOf("<pre>") >= 0)
                                {
                                    ln = ln.Replace("<pre>", "");
                                    pre_pre = true;
                                    if (!startLine) sb.AppendLine();
                                    if (ln.Trim().Length == 0) continue;
                                }
                                // A closing tag alone on its line ends the block at once. With
                                // text beside it, the text is still written as preformatted and
                                // the block ends afterwards, through the raw-line tests at the
                                // bottom of the loop.
                                if (ln.IndexOf("</code>") >= 0)
                                {
                                    ln = ln.Replace("</code>", "");
                                    if (ln.Trim().Length == 0)
                                    {
                                        pre_code = false;
                                        continue;
                                    }
                                }
                                if (ln.IndexOf("</pre>") >= 0)
                                {
                                    ln = ln.Replace("</pre>", "");
                                    if (ln.Trim().Length == 0)
                                    {
                                        pre_pre = false;
                                        continue;
                                    }
                                }
                                // A blank line passes both this branch and the next one, so it
                                // adds two line breaks to the text.
                                if (ln.Length == 0)
                                {
                                    sb.AppendLine("");
                                    startLine = true;
                                }
                                if (ln.Length == 0 || ln[0] == ' ' || pre_code == true || pre_pre == true)
                                {
                                    sb.AppendLine(ln);
                                    startLine = true;
                                }
                                else
                                {
                                    // Joins wrapped lines: "Shows a grid" followed by "bound to
                                    // data." becomes "Shows a grid bound to data.".
                                    if (!startLine)
                                    {
                                        sb.Append(' ');
                                    }
                                    sb.Append(ln);
                                    startLine = false;
                                }
                                // Tested on the raw line, so a closing tag that shared its line
                                // with text still ends the block after that text.
                                if (lines[i].IndexOf("</code>") >= 0) pre_code = false;
                                if (lines[i].IndexOf("</pre>") >= 0) pre_pre = false;
                            }
                            this.readme = sb.ToString();
                        }
                    }
                }
            }

            /// <summary>
            /// Returns filename when it exists. Otherwise it searches that folder and all its
            /// subfolders for the same name and returns the shortest matching path. Null when
            /// nothing is found or the search throws.
            /// </summary>
            private string getSubfile(string filename)
            {
                // here the user may lowercase the file in the zip...
                if (File.Exists(filename) == false)
                {
                    try
                    {
                        string dpath = Path.GetDirectoryName(filename);
                        string fname = Path.GetFileName(filename);
                        string[] pnames = Directory.GetFiles(dpath, fname, System.IO.SearchOption.AllDirectories);
                        filename = null;
                        if (pnames != null && pnames.Length > 0)
                        {
                            filename = pnames[0];
                            for (int i = 1; i < pnames.Length; i++)
                            {
                                if (pnames[i].Length < filename.Length) filename = pnames[i];
                            }
                        }
                    }
                    catch
                    {
                        filename = null;
                    }
                }
                return (filename);
            }

            /// <summary>
            /// Keeps the paths containing trigger, in their original order; returns null instead of
            /// an empty array when none match, and callers test for that.
            /// </summary>
            private string[] getMatchingFiles(string[] projfiles, string trigger)
            {
                List<string> mflist = new List<string>();
                foreach (string projfile in projfiles)
                {
                    // The match is a case-sensitive substring test on the full path. A null
                    // trigger, with no IDE year (14.0 or 15.0), matches nothing.
                    if (trigger != null && projfile.Contains(trigger))
                    {
                        mflist.Add(projfile);
                    }
                }
                if (mflist.Count <= 0) return null;
                return mflist.ToArray();
            }

            /// <summary>
            /// Does nothing when projfile is already set or the list is empty. Preferences are
            /// tried in order against file names, not paths. A preference starting with ~ or ^
            /// takes the first file whose name lacks the rest of it; any preference also takes a
            /// file whose name contains it as written. With no preferences or no hit, the first
            /// file is used. "~Web" over Grid.Web.csproj and Grid.vbproj picks Grid.vbproj.
            /// </summary>
            private void getPreferredFile(string[] projfiles, string preferences, ref string projfile)
            {
                if (projfile != null) return;
                if (projfiles == null || projfiles.Length == 0) return;
                if (preferences != null)
                {
                    projfile = null;
                    string[] preflist = preferences.Split(",;".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (preflist != null && preflist.Length > 0)
                    {
                        foreach (string pref in preflist)
                        {
                            for (int i = 0; i < projfiles.Length; i++)
                            {
                                string thisfile = Path.GetFileName(projfiles[i]);
                                if ((((pref[0] == '~') || (pref[0] == '^')) && (!thisfile.Contains(pref.Substring(1)))) || thisfile.Contains(pref))
                                {
                                    projfile = projfiles[i];
                                    break;
                                }
                            }
                            if (projfile != null) break;
                        }
                    }
                }
                if (projfile == null)
                {
                    projfile = projfiles[0];
                }
            }

            #region Public Interface
            /// <summary>
            /// ProcessDirectory adds the entry to the table when true and descends into subfolders
            /// otherwise.
            /// </summary>
            public bool IsEntry
            {
                get { return (readme != null); }
            }
            public string ReadmeText
            {
                get { return (readme); }
            }
            public string ProjName
            {
                get { return (projname); }
            }
            public string ProjFile
            {
                get { return (projfile); }
            }
            /// <summary>
            /// May be null; LoadSampleInTable writes "Yes" to the screenshot flag only when it is
            /// set.
            /// </summary>
            public Image ScreenShot
            {
                get { return screenshot; }
            }
            #endregion
        }

        #endregion

        #region PublicDelegate
        /// <summary>
        /// Hook VSEnvironment calls before starting the IDE, with the file to open and a revision
        /// code such as "100"; SampleLoader passes PrepEnv.
        /// </summary>
        public delegate void PrepDevenvHandler(string arg, string vsRev);
        #endregion
    }
}
