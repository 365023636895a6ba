using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SwfDownloader;
using SwfDownloader.Core;
using Xunit;

// Brain.Log, VarRead.VarMap and the Downloader statics are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SwfDownloader.Tests
{
    public class DownloaderTests : IDisposable
    {
        // The sample files of the stand-in asset server, read through file:// URLs.
        static readonly string Assets = Path.GetFullPath(Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "assets"));

        /// <summary>
        /// The Guid in "N" format is 32 hex digits without dashes, so every test instance writes
        /// into its own folder.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "swfdl_" + Guid.NewGuid().ToString("N"));
        StringWriter output;

        /// <summary>
        /// Every test creates root through WriteConf, directly or via Run, so the recursive delete
        /// finds it.
        /// </summary>
        public void Dispose() => Directory.Delete(root, true);

        // The shipped conf.ini, pointed at the same sample files through file:// URLs; a line in
        // front overrides, since the first key wins.
        string WriteConf(params string[] lines)
        {
            Directory.CreateDirectory(root);
            string conf = Path.Combine(root, "conf.ini");
            File.WriteAllLines(conf, lines.Concat(File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "conf.ini"))
                .Select(line => line.Replace("http://127.0.0.1:8765", "file://" + Assets))));
            return conf;
        }

        // One run as Main joins the classes; returns the release folder.
        string Run(string name, string answer = "", params string[] conf)
        {
            output = new StringWriter();
            Console.SetOut(output);
            // The trailing newline turns the answer into one input line, so a prompt about an
            // existing release reads "n" or "y", or a blank line when no answer is given.
            Console.SetIn(new StringReader(answer + "\n"));
            Brain.Log = new Display("1.0", "test");
            VarRead.Load(WriteConf(conf));
            Swf swf = new Swf(VarRead.GetVar("gordon.url"), VarRead.GetVar("external.variables"),
                VarRead.GetVar("external.flash.texts"), VarRead.GetVar("productdata"),
                VarRead.GetVar("furnidata"), VarRead.GetVar("hof_furni"), VarRead.GetVar("gamedata"));
            Downloader.thisDir = root + "\\Downloads\\";
            // filesDownloaded is static and would otherwise carry over, and the rename test
            // expects 14 and then 0 on successive runs.
            Downloader.filesDownloaded = 0;
            // The constructor performs the whole download, and the revision flag is set only by
            // the exact value "true".
            new Downloader(name, swf, VarRead.GetVar("furni.revisionfolder") == "true");
            // The name is read back from thisDir after the run, so the folder the downloader
            // actually chose (upper-cased or suffixed) is returned. Backslashes become slashes so
            // DirectoryInfo finds the last segment on a Unix file system.
            return Path.Combine(root, "Downloads", new DirectoryInfo(Downloader.thisDir.Replace('\\', '/')).Name);
        }

        /// <summary>
        /// Ordinal order keeps expectations fixed, e.g. "chair_3_icon.png" sorts before
        /// "chair_icon.png" because '3' is below 'i'.
        /// </summary>
        static string[] Files(string dir) =>
            Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray();

        /// <summary>
        /// Cutting dir plus one separator leaves relative paths such as "dcr/hof_furni/icon", which
        /// the expected arrays spell with forward slashes.
        /// </summary>
        static string[] Dirs(string dir) =>
            Directory.GetDirectories(dir, "*", SearchOption.AllDirectories)
                .Select(d => d.Substring(dir.Length + 1)).OrderBy(d => d, StringComparer.Ordinal).ToArray();

        static (int code, string text) Start(string dir, string input)
        {
            // Running in dir lets the program pick up the conf.ini that WriteConf put there.
            var info = new ProcessStartInfo("mono", "\"" + typeof(Downloader).Assembly.Location + "\"")
            {
                WorkingDirectory = dir, UseShellExecute = false,
                RedirectStandardInput = true, RedirectStandardOutput = true
            };
            // This Mono setting maps Windows-style paths, such as the backslashed download folder,
            // onto the host file system.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(info))
            {
                p.StandardInput.Write(input);
                // Closing input ends the answers, and stdout is drained before WaitForExit so a
                // full pipe cannot stall the child.
                p.StandardInput.Close();
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, text);
            }
        }

        [Fact]
        public void Start_AsksForTheReleaseAndDownloadsEverything()
        {
            WriteConf();
            var (code, text) = Start(root, "march\nk");
            int written = Directory.GetFiles(Path.Combine(root, "Downloads", "MARCH"), "*", SearchOption.AllDirectories).Length;
            Assert.Contains("Name for this release:", text);
            Assert.Contains("Download complete! [" + written + " ripped files]", text);
            // 14 is the file count for the complete sample asset set, which the in-process tests
            // also expect.
            Assert.Equal(14, written);
            Assert.Equal(0, code);

            // Dropping hof_furni= makes the lookup fail: the run must report the key, create no
            // Downloads folder and still exit with 0.
            File.WriteAllLines(Path.Combine(root, "conf.ini"),
                File.ReadAllLines(Path.Combine(root, "conf.ini")).Where(l => !l.StartsWith("hof_furni=")));
            Directory.Delete(Path.Combine(root, "Downloads"), true);
            (code, text) = Start(root, "march\nk");
            Assert.Contains("[VarRead(hof_furni)] key not found in Config File", text);
            Assert.False(Directory.Exists(Path.Combine(root, "Downloads")));
            Assert.Equal(0, code);
        }

        [Fact]
        public void Settings_SkipCommentsAndSplitAtTheFirstEquals()
        {
            // The quote, slash and hash lines and "no equals" are skipped; "a=b=c" splits once,
            // and "a=second" loses to the earlier key.
            VarRead.Load(WriteConf("'quote=1", "//slash=1", "#hash=1", "no equals", "a=b=c", "a=second"));
            Assert.Equal("b=c", VarRead.GetVar("a"));
            Assert.Equal(12, VarRead.VarMap.Count); // the shipped keys and "a" alone
        }

        [Fact]
        public void ReleaseFolder_UpperCasesTheNameOrMakesOne()
        {
            string rel = Run("march");
            Assert.Equal("MARCH", Path.GetFileName(rel));
            Assert.Equal(new[] { "dcr", "dcr/hof_furni", "dcr/hof_furni/ccts", "dcr/hof_furni/icon", "dcr/hof_furni/mp3",
                "gamedata", "localgordon" }, Dirs(rel));

            // An empty name yields ICON_ plus 32 hex digits, and download.swf.complete=false
            // leaves out localgordon, mp3 and ccts.
            rel = Run("", "", "download.swf.complete=false");
            Assert.Matches("^ICON_[0-9a-f]{32}$", Path.GetFileName(rel));
            Assert.Equal(new[] { "dcr", "dcr/hof_furni", "dcr/hof_furni/icon", "gamedata" }, Dirs(rel));
        }

        [Fact]
        public void ReleaseFolder_ExistingNameIsRenamedOrContinued()
        {
            Run("march");
            // Answering "n" for an existing MARCH makes a suffixed folder and downloads all 14
            // files again, while "y" below reuses MARCH and downloads nothing new.
            string renamed = Run("march", "n");
            Assert.Matches("^MARCH_[0-9a-f]{32}$", Path.GetFileName(renamed));
            Assert.Equal(14, Downloader.filesDownloaded);
            Assert.Contains("this ReleaseName already exists", output.ToString());

            string reused = Run("march", "y");
            Assert.Equal("MARCH", Path.GetFileName(reused));
            Assert.Equal(0, Downloader.filesDownloaded);
            Assert.Equal(2, Directory.GetDirectories(Path.Combine(root, "Downloads")).Length);
        }

        [Fact]
        public void Client_KeepsHhLibrariesAndKeptFigureLibraries()
        {
            string rel = Run("march");
            Assert.Equal(new[] { "config_habbo.xml", "figuremap.xml", "hair_F_bob.swf", "hh_room.swf", "shirt_M_tee.swf" },
                Files(Path.Combine(rel, "localgordon")));
            Assert.Equal(new[] { "external_flash_texts", "external_variables", "furnidata", "productdata" },
                Files(Path.Combine(rel, "gamedata")));
        }

        [Fact]
        public void FurniIcons_GoToTheIconOrRevisionFolder()
        {
            string rel = Run("flat");
            Assert.Equal(new[] { "chair_3_icon.png", "chair_icon.png", "lamp_icon.png" },
                Files(Path.Combine(rel, "dcr", "hof_furni", "icon")));

            // With revision folders, icons are grouped by revision number (101, 102) instead of
            // the icon folder.
            rel = Run("byrev", "", "furni.revisionfolder=true", "download.dcr.furni=false");
            Assert.Equal(new[] { "chair_3_icon.png", "chair_icon.png" }, Files(Path.Combine(rel, "dcr", "hof_furni", "101")));
            Assert.Equal(new[] { "lamp_icon.png" }, Files(Path.Combine(rel, "dcr", "hof_furni", "102")));
        }

        [Fact]
        public void FurniSwfs_ColourVariantsShareOnePackage()
        {
            // Icons for chair and chair_3 exist, but only one chair.swf is expected, since colour
            // variants share a package.
            string rel = Run("flat", "", "download.icon.furni=false");
            Assert.Equal(new[] { "chair.swf", "lamp.swf" }, Files(Path.Combine(rel, "dcr", "hof_furni")));
            Assert.Empty(Files(Path.Combine(rel, "dcr", "hof_furni", "icon")));

            rel = Run("byrev", "", "furni.revisionfolder=true", "download.icon.furni=false");
            Assert.Equal(new[] { "chair.swf" }, Files(Path.Combine(rel, "dcr", "hof_furni", "101")));
            Assert.Equal(new[] { "lamp.swf" }, Files(Path.Combine(rel, "dcr", "hof_furni", "102")));
        }

        [Fact]
        public void MissingAndUnsafeEntries_AreSkippedAndTheRunGoesOn()
        {
            string rel = Run("byrev", "", "furni.revisionfolder=true");
            string text = output.ToString();
            Assert.Contains("[FileNotFound]-> file://" + Assets + "/gordon/hh_missing.swf", text);
            Assert.Contains("ghost.swf", text);
            Assert.Contains("Download complete! [14 ripped files]", text);
            Assert.Empty(Files(Path.Combine(rel, "dcr", "hof_furni", "103")));
            // Missing files are reported and skipped, folder 103 stays empty, and Downloads holds
            // only the release folder.
            Assert.Equal(new[] { rel }, Directory.GetFileSystemEntries(Path.Combine(root, "Downloads")));
        }
    }
}
