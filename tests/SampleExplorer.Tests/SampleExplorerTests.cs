/*
 * Runs the real program end to end. Each test builds a sample tree under its own random temp
 * folder, starts this same test assembly under mono with folders and options as arguments, and
 * asserts on the lines the child prints ("title:", "product:", "line:", "readme:", "dialog:"). All
 * the helpers work under _root: Sample writes sample folders, Register writes registry values,
 * Install copies the built devenv.exe, Build compiles assemblies with a chosen file version, and
 * Log waits for a launched program's log. Anything put in _environment before Run reaches the
 * child, and Dispose deletes the whole tree.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.CSharp;
using Xunit;

namespace SampleExplorer.Tests
{
    /// <summary>
    /// Each test lays out a sample tree in a folder of its own and runs the real window on it in a
    /// child process (WindowDump), with the folders given relative to that folder. Under Mono,
    /// MONO_IOMAP maps '\' only in a path that starts at the root, so relative ones use '/'. The
    /// child's registry is a folder of the test's own (MONO_REGISTRY_PATH), empty until Register.
    /// </summary>
    public class SampleExplorerTests : IDisposable
    {
        /// <summary>
        /// Unique per test, since xunit creates a new instance for each test; every relative path
        /// in the helpers, and the child's working directory, hang off it.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "SampleExplorerTests", Path.GetRandomFileName());
        // xunit runs a shadow copy of the tests, so the built file is found through CodeBase.
        private static readonly string _testExe = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
        /// <summary>
        /// Copied into the child's environment after the two Mono variables, so a test can add to
        /// or override them; entries stay for later Run calls in the same test.
        /// </summary>
        private readonly Dictionary<string, string> _environment = new Dictionary<string, string>();

        public SampleExplorerTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            // Recursive, so the registry folder, the built assemblies and any program logs go with
            // it.
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// A null readme writes no readme.txt. The screenshot and project files are written empty,
        /// so only their presence and names count. Example: Sample("samples/Old", "Old\n", true,
        /// "Old2008.csproj") makes samples/Old holding readme.txt, screenshot.png and an empty
        /// Old2008.csproj.
        /// </summary>
        private void Sample(string folder, string readme, bool screenshot, params string[] projectFiles)
        {
            string dir = Path.Combine(_root, folder);
            Directory.CreateDirectory(dir);
            if (readme != null) File.WriteAllText(Path.Combine(dir, "readme.txt"), readme);
            if (screenshot) File.WriteAllBytes(Path.Combine(dir, "screenshot.png"), new byte[0]);
            foreach (string projectFile in projectFiles)
            {
                File.WriteAllText(Path.Combine(dir, projectFile), "");
            }
        }

        /// <summary>
        /// Writes a string value as Mono's registry keeps it: one folder a key, in lower case.
        /// </summary>
        private void Register(string key, string name, string value)
        {
            // Only the key is lowered, not the name or value:
            // SOFTWARE\Wow6432Node\Microsoft\VCSExpress\10.0 becomes
            // registry/LocalMachine/software/wow6432node/microsoft/vcsexpress/10.0.
            string dir = Path.Combine(_root, "registry/LocalMachine/" + key.ToLower().Replace('\\', '/'));
            Directory.CreateDirectory(dir);
            // The whole values.xml is rewritten, so a key keeps only the last value registered on
            // it.
            File.WriteAllText(Path.Combine(dir, "values.xml"), "<values><value name=\"" + name + "\" type=\"string\">" + value + "</value></values>");
        }

        /// <summary>
        /// Puts copies of the stand-in for Visual Studio, built beside the tests, into a folder.
        /// </summary>
        private void Install(string folder, params string[] names)
        {
            Directory.CreateDirectory(Path.Combine(_root, folder));
            foreach (string name in names)
            {
                // Each copy takes the given name, so its log is named after it too; File.Copy
                // throws if the name is already in the folder, so a name can be installed only
                // once per folder.
                File.Copy(Path.Combine(Path.GetDirectoryName(_testExe), "devenv.exe"), Path.Combine(_root, folder, name));
            }
        }

        /// <summary>
        /// Compiles a small assembly with the given file version; references are paths under the
        /// test's folder.
        /// </summary>
        private void Build(string path, string fileVersion, string source, params string[] references)
        {
            for (int i = 0; i < references.Length; i++)
            {
                // Rewrites the caller's params array in place.
                references[i] = Path.Combine(_root, references[i]);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_root, path)));
            CompilerParameters parameters = new CompilerParameters(references, Path.Combine(_root, path));
            // The file version attribute is prepended to the source, because FileVersionInfo reads
            // it later to tell which copy ended up in Bin.
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, "[assembly: System.Reflection.AssemblyFileVersion(\"" + fileVersion + "\")] " + source);
            Assert.False(results.Errors.HasErrors, path);
        }

        /// <summary>
        /// The stand-in runs on after the window has closed: waits until its log holds a line.
        /// </summary>
        private string Log(string path, string line)
        {
            string file = Path.Combine(_root, path);
            string log = "";
            // Polls up to 300 times at 100 ms, about 30 seconds, rereading the whole file each
            // time. If the line never appears, the last text read is returned, so the caller's
            // assertion fails while showing the log.
            for (int i = 0; i < 300 && !log.Contains(line); i++)
            {
                Thread.Sleep(100);
                if (File.Exists(file)) log = File.ReadAllText(file);
            }
            return log;
        }

        private string Run(params string[] args)
        {
            // Each argument is quoted: Run("-tWidgets", "lib/samples") gives "<test exe>"
            // "-tWidgets" "lib/samples".
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + _testExe + "\" \"" + String.Join("\" \"", args) + "\"");
            psi.WorkingDirectory = _root;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_root, "registry");
            foreach (KeyValuePair<string, string> variable in _environment)
            {
                psi.EnvironmentVariables[variable.Key] = variable.Value;
            }
            using (Process child = Process.Start(psi))
            {
                // Standard output is read to the end before waiting, so a child that prints a lot
                // cannot stall on a full pipe; standard error is read only for the failure
                // message.
                string output = child.StandardOutput.ReadToEnd();
                Assert.True(child.WaitForExit(60000));
                Assert.True(child.ExitCode == 0, child.StandardError.ReadToEnd() + psi.Arguments);
                return output;
            }
        }

        [Fact]
        public void Start_TitlesTheWindowFromTheFirstFolderOrTheTitleOption()
        {
            Sample("lib/samples/Grid", "Grid\n", true, "Grid2010.csproj");

            // An absolute folder in '\' form and no -t: the title ends with the folder's last
            // name, and the product label falls back to "Product".
            string output = Run(_root + "\\lib\\samples");
            Assert.Contains("title: Samples of samples\n", output);
            Assert.Contains("product: Product\n", output);

            // -tWidgets sets both the title's ending and the product label.
            output = Run("-tWidgets", "lib/samples");
            Assert.Contains("title: Samples of Widgets\n", output);
            Assert.Contains("product: Widgets\n", output);
        }

        [Fact]
        public void Scan_MergesLanguagesByTitleAndNeedsAScreenshotUnlessNi()
        {
            Sample("samples/Grid/CS", "Grid's Demo\n", true, "Grid2010.csproj");
            Sample("samples/Grid/VB", "Grid's Demo\n", true, "Grid2010.vbproj");
            Sample("samples/Grid/CS/Nested", "Nested\n", true, "Nested2010.csproj");
            Sample("samples/Old", "Old\n", true, "Old2008.csproj");
            Sample("samples/NoReadme", null, true, "NoReadme2010.csproj");
            Sample("others/Chart", "Chart\n", false, "Chart2010.csproj");
            Sample("others/Site", "Site\n", false, "Site2010.sln");

            // Seven samples give exactly one line, with the CS and VB folders merged under their
            // shared readme title; the next assertion counts the "line: " prefixes by splitting on
            // them.
            string output = Run("samples", "others");
            Assert.Contains("line: Grid's Demo (CS) (VB) | Run C# True | Run VB True | Grid2010.csproj | Grid2010.vbproj\n", output);
            Assert.Equal(1, output.Split(new string[] { "line: " }, StringSplitOptions.None).Length - 1);

            // With -ni placed between the folders, the screenshot-less Chart and Site are listed
            // too.
            output = Run("samples", "-ni", "others");
            Assert.Contains("line: Chart (CS) | Run C# True | Run VB False | Chart2010.csproj | \n", output);
            // A .sln with no .cs or .vb file beside it is in neither language.
            Assert.Contains("line: Site | Run C# False | Run VB False\n", output);
        }

        [Fact]
        public void ProjectFile_IsChosenByTemplatePreferenceAndVersion()
        {
            string[] tagged = new string[] { "X.csproj", "X2008.csproj", "X2010.csproj", "X2010.vbproj" };
            Sample("choose/plain", "Plain\n", true, tagged);
            Sample("choose/pref", "Pref\n", true, tagged);
            Sample("choose/removed", "Removed\n", true, tagged);
            Sample("choose/sln", "Sln\n", true, "Y2010.csproj", "Y2010.sln", "Y.cs");

            // Options sit between folders. Plain takes X2010.csproj from the tagged files, and
            // -pvb makes pref open X2010.vbproj in VB only. The '~*2010*.csproj' pattern drops
            // X2010.csproj, so removed falls back to X2008.csproj. *.sln lets sln open Y2010.sln
            // rather than its .csproj.
            string output = Run("choose/plain", "-pvb", "choose/pref", "-f*.csproj;~*2010*.csproj", "choose/removed", "-f*.csproj;*.sln", "choose/sln");
            Assert.Contains("line: Plain (CS) | Run C# True | Run VB False | X2010.csproj | \n", output);
            Assert.Contains("line: Pref (VB) | Run C# False | Run VB True |  | X2010.vbproj\n", output);
            Assert.Contains("line: Removed (CS) | Run C# True | Run VB False | X2008.csproj | \n", output);
            Assert.Contains("line: Sln (CS) | Run C# True | Run VB False | Y2010.sln | \n", output);

            // With -v8 and only *.csproj, neither tagged file is taken, so the untagged X.csproj
            // is chosen.
            output = Run("-v8", "-f*.csproj", "choose/plain");
            Assert.Contains("line: Plain (CS) | Run C# True | Run VB False | X.csproj | \n", output);

            // 15.0 gives no year to match on.
            output = Run("-v15", "choose/plain");
            Assert.Contains("line: Plain (CS) | Run C# True | Run VB False | X.csproj | \n", output);
        }

        [Fact]
        public void Show_ReadmeKeepsCodeAndPreLinesAndJoinsTheRest()
        {
            Sample("samples/Grid", "Grid\nskipped\nShows a grid.\nIt has rows.\n<code>\nint x = 1;\n  y();\n</code>\n\n<pre>a\nb</pre> c\n  indented\nThe end.\n", true, "Grid2010.csproj");

            string output = Run("samples");
            // WindowDump prints newlines as a literal \n, so the readme is one line. The first two
            // lines are dropped and the plain lines after them are joined with spaces. From the
            // code block on, lines keep their own breaks and indentation, and the code and pre
            // tags are removed.
            Assert.Contains("readme: Shows a grid. It has rows.\\nint x = 1;\\n  y();\\n\\n\\na\\nb c\\n  indented\\nThe end.\n", output);
        }

        [Fact]
        public void Open_RunGivesTheIdeTheRowsProjectFileOrSaysThatNoneWasFound()
        {
            Sample("samples/Grid/CS", "Grid\n", true, "Grid2010.csproj");
            Sample("samples/Grid/VB", "Grid\n", true, "Grid2010.vbproj");

            // With no IDE found, each of the two enabled buttons shows the same message, so it is
            // printed twice.
            string output = Run("samples");
            Assert.Contains("line: Grid (CS) (VB) | Run C# True | Run VB True | Grid2010.csproj | Grid2010.vbproj\n", output);
            Assert.Equal(2, output.Split(new string[] { "dialog: Unable to Launch sample.\n" }, StringSplitOptions.None).Length - 1);

            // The tools variable of VS 2010 names Common7\Tools; the IDE is beside it in Common7\IDE.
            Install("VS/Common7/IDE", "devenv.exe");
            _environment["VS100COMNTOOLS"] = _root + "\\VS\\Common7\\Tools\\";
            output = Run("samples");
            Assert.DoesNotContain("dialog:", output);
            // Both launches append to one devenv.log, each line holding the project's path
            // relative to _root.
            Assert.Contains("samples/Grid/CS/Grid2010.csproj\n", Log("VS/Common7/IDE/devenv.log", "csproj"));
            Assert.Contains("samples/Grid/VB/Grid2010.vbproj\n", Log("VS/Common7/IDE/devenv.log", "vbproj"));
        }

        [Fact]
        public void Open_ExpressAlternatesOpenTheirOwnLanguage()
        {
            Sample("samples/Grid/CS", "Grid\n", true, "Grid2010.csproj");
            Sample("samples/Grid/VB", "Grid\n", true, "Grid2010.vbproj");
            // An Express edition registers its folder, which holds no devenv.exe.
            Install("Express", "VCSExpress.exe", "VBExpress.exe");
            // Only the C# edition is registered, with InstallDir pointing at the Express folder.
            Register("SOFTWARE\\Wow6432Node\\Microsoft\\VCSExpress\\10.0", "InstallDir", _root + "/Express");

            // -a names one program per language; each log must hold exactly its own language's
            // project, so neither program was given the other's.
            string output = Run("-aVCSExpress.exe;VBExpress.exe", "samples");
            Assert.DoesNotContain("dialog:", output);
            Assert.Equal("samples/Grid/CS/Grid2010.csproj\n", Log("Express/VCSExpress.log", "csproj"));
            Assert.Equal("samples/Grid/VB/Grid2010.vbproj\n", Log("Express/VBExpress.log", "vbproj"));
        }

        [Fact]
        public void WebSite_RunCopiesTheNamedAssembliesAndTheirReferencesIntoBinUnlessBinHasAHigherVersion()
        {
            Sample("samples/Site", "Site\n", true, "Site2010.sln", "Default.aspx.cs");
            Sample("samples/Site/Pages", null, false);
            // Three sources name assemblies to copy: a Register directive in an .aspx in a
            // subfolder, a .licx line, and the SampleExplorerAssemblies app setting in web.config.
            File.WriteAllText(Path.Combine(_root, "samples/Site/Pages/Default.aspx"), "<%@ Page Language=\"C#\" %>\n<%@ Register Assembly=\"C1.Web.X, Version=2.0.0.0\" Namespace=\"C1.Web.X\" TagPrefix=\"c1\" %>\n<html>\n");
            File.WriteAllText(Path.Combine(_root, "samples/Site/licenses.licx"), "C1.Licensed.Control, C1.Licensed\n");
            File.WriteAllText(Path.Combine(_root, "samples/Site/web.config"), "<configuration><appSettings><add key=\"SampleExplorerAssemblies\" value=\"C1.Configured\" /></appSettings></configuration>");
            // A reference chain from C1.Web.X to C1.Base to C1.Core, so copying X must bring Base
            // and Core along.
            Build("lib/C1.Core.dll", "2.0.0.0", "public class Core {}");
            Build("lib/C1.Base.dll", "2.0.0.0", "public class Base { public Core c; }", "lib/C1.Core.dll");
            Build("lib/C1.Web.X.dll", "2.0.0.0", "public class X : Base {}", "lib/C1.Base.dll");
            // A second site, run after the first, names only C1.Web.Y, which refers to the C1.Web.X
            // already resolved: X's references, and theirs, are still copied.
            Sample("samples/Site2", "Site2\n", true, "Site22010.sln", "Default.aspx.cs");
            File.WriteAllText(Path.Combine(_root, "samples/Site2/Default.aspx"), "<%@ Register Assembly=\"C1.Web.Y\" %>\n");
            Build("lib/C1.Web.Y.dll", "2.0.0.0", "public class Y { public X x; }", "lib/C1.Web.X.dll", "lib/C1.Base.dll");
            Build("lib/C1.Licensed.dll", "2.0.0.0", "public class Licensed {}");
            Build("lib/C1.Configured.dll", "2.0.0.0", "public class Configured {}");
            // The file version decides, not the write time: Bin's older but higher C1.Web.X stays,
            // its newer but lower C1.Configured is replaced.
            Build("samples/Site/Bin/C1.Web.X.dll", "3.0.0.0", "public class X {}");
            Build("samples/Site/Bin/C1.Configured.dll", "1.0.0.0", "public class Configured {}");
            File.SetLastWriteTime(Path.Combine(_root, "samples/Site/Bin/C1.Web.X.dll"), new DateTime(2000, 1, 1));
            File.SetLastWriteTime(Path.Combine(_root, "samples/Site/Bin/C1.Configured.dll"), DateTime.Now.AddDays(1));
            // As on Windows, the registered folder ends in '\'.
            Register("SOFTWARE\\Microsoft\\.NETFramework\\v4.0.30319\\AssemblyFoldersEx\\C1", "", _root + "/lib\\");
            Install("VS/Common7/IDE", "devenv.exe");
            _environment["VS100COMNTOOLS"] = _root + "\\VS\\Common7\\Tools\\";

            string output = Run("samples");
            Assert.DoesNotContain("dialog:", output);
            // Both sites are opened in list order, and each .sln path is written to the same log.
            Assert.Equal("samples/Site/Site2010.sln\nsamples/Site2/Site22010.sln\n", Log("VS/Common7/IDE/devenv.log", "Site22010.sln"));
            string bin = Path.Combine(_root, "samples/Site/Bin/");
            Assert.Equal("3.0.0.0", FileVersionInfo.GetVersionInfo(bin + "C1.Web.X.dll").FileVersion);
            Assert.Equal("2.0.0.0", FileVersionInfo.GetVersionInfo(bin + "C1.Configured.dll").FileVersion);
            // The references were copied even though Bin's own C1.Web.X was kept.
            Assert.True(File.Exists(bin + "C1.Base.dll") && File.Exists(bin + "C1.Core.dll") && File.Exists(bin + "C1.Licensed.dll"));
            Assert.True(File.Exists(Path.Combine(_root, "samples/Site2/Bin/C1.Core.dll")));
        }
    }
}
