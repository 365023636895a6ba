/*
 * Sets up a colored console, loads settings from conf.ini, packs the configured URLs into a Swf,
 * asks for a release name and hands everything to Downloader, whose constructor does all of the
 * work. Downloader first turns the release name into a folder under Downloads. It then points the
 * shared static thisDir at that folder, so every later save path and every isUnderDownloads check
 * resolve inside it. All downloads share one WebClient and one counter, and each optional group is
 * switched on by a config key equal to the exact string "true". Furnidata is saved to disk before
 * either furni loop runs, because both loops read it back from there.
 */
using System;
using System.Linq;
using System.IO;
using System.Net;
using SwfDownloader.Core;

namespace SwfDownloader
{
    class Brain
    {
        /// <summary>
        /// Shared console writer used by Downloader and VarRead; it must be assigned before
        /// VarRead.Load runs, because Load reports errors through it.
        /// </summary>
        public static Display Log;
        public static string Version = "1.0";
        static void Main(string[] args)
        {
            Console.ForegroundColor = ConsoleColor.Gray;

            // The Display constructor sets the title and window size and clears the screen, so it
            // has to come before the banner.
            Log = new Display(Version, "Habbo ICON Downloader");

            //Some shity ass2 console art
            Log.WriteLine("\n", Cor.G);
            Log.WriteLine("    ██████ █████ ██████ ████   ██", Cor.W);
            Log.WriteLine("      ██   ██    ██  ██ ██ ██  ██", Cor.W);
            Log.WriteLine("      ██   ██    ██  ██ ██  ██ ██", Cor.W);
            Log.WriteLine("    ██████ █████ ██████ ██   ████", Cor.W);
            Log.WriteLine(" Habbo Furni Icon Downloader - written by TALVIRIO", Cor.W);
            Log.WriteLine("        v" + Version + "\n", Cor.W);
            Console.ForegroundColor = ConsoleColor.Gray;

            //load conf.ini
            VarRead.Load("conf.ini");

            //Check vars
            Log.WriteLine("[Init]-> Setting swf variables...", Cor.G);
            // A key missing from conf.ini makes GetVar end the process, so all seven keys are
            // checked here, before any folder is made.
            Swf SwfData = new Swf(
                VarRead.GetVar("gordon.url"),
                VarRead.GetVar("external.variables"),
                VarRead.GetVar("external.flash.texts"),
                VarRead.GetVar("productdata"),
                VarRead.GetVar("furnidata"),
                VarRead.GetVar("hof_furni"),
                VarRead.GetVar("gamedata"));

            Log.WriteLine("Name for this release:", Cor.G);
            // Write leaves the foreground Black, so without this reset the typed name would not be
            // visible.
            Console.ForegroundColor = ConsoleColor.Gray;
            // Only the exact lowercase "true" turns this on; "True" or "yes" count as off.
            bool revisioning = (VarRead.GetVar("furni.revisionfolder") == "true");
            // An empty answer is replaced in organizeDirectories by a generated ICON_ name.
            string releaseName = Console.ReadLine();
            // The whole download runs inside the constructor; the instance is not kept.
            new Downloader(releaseName, SwfData, revisioning);
            Console.ReadKey();
        }
    }

    /// <summary>
    /// Downloads client files into a per-release folder; constructing an instance sets up the
    /// folders and then runs every download.
    /// </summary>
    class Downloader
    {
        public string RELEASE_NAME = "";
        public Swf SwfData = null;

        /// <summary>
        /// Starts as the Downloads root and is replaced by the release folder in
        /// organizeDirectories; isUnderDownloads compares against whatever value it holds at call
        /// time.
        /// </summary>
        public static String thisDir = Directory.GetCurrentDirectory() + "\\Downloads\\";
        /// <summary>
        /// Static and created in the constructor, so downloadFile and the DownloadString calls all
        /// use one client.
        /// </summary>
        public static WebClient down = null;
        /// <summary>
        /// Counts only downloads that finished; it is static and is never reset.
        /// </summary>
        public static int filesDownloaded = 0;

        private bool setrevisions = false;

        public Downloader(string ReleaseName, Swf swf)
        {
            // Upper-cased, so the release folder name is always upper case.
            this.RELEASE_NAME = ReleaseName.ToUpper();
            this.SwfData = swf;
            down = new WebClient();
            Brain.Log.WriteLine("[HICON]-> Creating Directories...", Cor.G);
            // Must run before startDownloads, because it moves thisDir into the release folder
            // that all later paths rely on.
            organizeDirectories();
            Brain.Log.WriteLine("[HICON]-> Starting Downloads...", Cor.G);
            startDownloads();
            Brain.Log.WriteLine("[HICON]-> Download complete! [" + filesDownloaded + " ripped files]", Cor.LG);
        }

        /// <summary>
        /// The chained constructor runs first and performs every download; only then does this body
        /// store the flag.
        /// </summary>
        public Downloader(string ReleaseName, Swf swf, bool setrevisions) : this(ReleaseName, swf)
        {
            this.setrevisions = setrevisions;
        }

        public void startDownloads()
        {
            // In complete mode this fetches config_habbo.xml, then each library it lists whose
            // name starts with hh, then figuremap.xml and the clothing libraries it names.
            if (VarRead.GetVar("download.swf.complete") == "true")
            {
                /* Start downloading gordon */
                /* First, we download config_habbo to get the libs */
                downloadFile(SwfData.Gordon + "/config_habbo.xml", thisDir + "localgordon\\config_habbo.xml", true);

                /* Now split the files */
                string[] swfFilesLocations = down.DownloadString(this.SwfData.Gordon + "/config_habbo.xml").Split(
                    new string[] { "<library url=", "/>" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string file in swfFilesLocations)
                {
                    string clear = file.Replace("\"", "");
                    if (clear.StartsWith("hh"))
                    {
                        downloadFile(SwfData.Gordon + "/" + clear, thisDir + "localgordon\\" + clear, true);
                    }
                }

                /* Download figuremap.xml */
                downloadFile(SwfData.Gordon + "/figuremap.xml", thisDir + "localgordon\\figuremap.xml", true);
                // An entry such as <lib id="hair_F_x" revision="1"/> splits into "hair_F_x"; after
                // the quotes are removed and .swf is added, it becomes hair_F_x.swf.
                string[] clothesSwfLocations = down.DownloadString(this.SwfData.Gordon + "/figuremap.xml").Split(
                    new string[] { "<lib id=", " revision" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string clothing in clothesSwfLocations)
                {
                    string clear = clothing.Replace("\"", "") + ".swf";
                    // Only names with these prefixes are fetched, tested in lower case, so Hair_
                    // and hair_ both match.
                    if (clear.ToLower().StartsWith("jacket") ||
                        clear.ToLower().StartsWith("shirt") ||
                        clear.ToLower().StartsWith("shoes") ||
                        clear.ToLower().StartsWith("trousers") ||
                        clear.ToLower().StartsWith("hair") ||
                        clear.ToLower().StartsWith("acc") ||
                        clear.ToLower().StartsWith("hat") ||
                        clear.ToLower().StartsWith("hh"))
                    {
                        downloadFile(SwfData.Gordon + "/" + clear, thisDir + "localgordon\\" + clear, true);
                    }
                }
            }
            // The texts, the variables and productdata are fetched only in complete mode;
            // furnidata below is always fetched.
            if (VarRead.GetVar("download.swf.complete") == "true")
            {
                //gamedata
                downloadFile(SwfData.ExternalFlashTexts, thisDir + "gamedata\\external_flash_texts", true);
                downloadFile(SwfData.ExternalVariables, thisDir + "gamedata\\external_variables", true);
                downloadFile(SwfData.Productdata, thisDir + "gamedata\\productdata", true);
            }
            // Both furni loops read this saved file from disk, and an existing copy is reused
            // rather than downloaded again.
            downloadFile(SwfData.Furnidata, thisDir + "gamedata\\furnidata", true);

            if (VarRead.GetVar("download.icon.furni") == "true")
            {
                //Download all the furnis from furnidata (split that and put _icon)
                string[] lines = File.ReadAllText(thisDir + "gamedata\\furnidata").Split(
                    new string[] { "[\"", "\"],[\"" }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < lines.Length; i++)
                {
                    string linea = lines[i];
                    try
                    {
                        // For an entry 7","s","chair*2","45 the quote split gives 7 , s , chair*2
                        // , 45, so index 4 is chair*2 and index 6 is 45; an empty quoted field
                        // disappears and shifts later indexes.
                        string[] DATA_SPLIT = linea.Split(new string[] { "\"", "\"" }, StringSplitOptions.RemoveEmptyEntries);
                        string classname = "";
                        // chair*2 becomes chair_2_icon.png and plain chair becomes chair_icon.png;
                        // a name containing *_icon keeps only the text before the first star, plus
                        // _icon.png.
                        if (DATA_SPLIT[4].Contains("*_icon"))
                        {
                            classname = DATA_SPLIT[4].Split('*')[0];
                        }
                        else
                        {
                            classname = DATA_SPLIT[4].Replace("*", "_");
                        }
                        classname += "_icon.png";
                        // With revision folders on, each icon goes under a folder named by field
                        // 6; a value that resolves outside the release folder skips the entry.
                        if (VarRead.GetVar("furni.revisionfolder") == "true")
                        {
                            if (!isUnderDownloads(thisDir + "dcr\\hof_furni\\" + DATA_SPLIT[6]))
                                continue;
                            Directory.CreateDirectory(thisDir + "dcr\\hof_furni\\" + DATA_SPLIT[6]);
                            downloadFile(SwfData.HofFurni + "/" + DATA_SPLIT[6] + "/" + classname,
                                thisDir + "dcr\\hof_furni\\" + DATA_SPLIT[6] + "\\" + classname, false);
                        }
                        else
                        {
                            // Without revision folders, all icons go into one icon folder, so
                            // icons with the same name from different revisions share a single
                            // file.
                            downloadFile(SwfData.HofFurni + "/" + DATA_SPLIT[6] + "/" + classname,
                                thisDir + "dcr\\hof_furni\\icon\\" + classname, false);
                        }
                    }
                    catch { }
                }
            }

            if (VarRead.GetVar("download.dcr.furni") == "true")
            {
                //Download all the furnis from furnidata (split that and put .swf)
                string[] lines = File.ReadAllText(thisDir + "gamedata\\furnidata").Split(
                    new string[] { "[\"", "\"],[\"" }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < lines.Length; i++)
                {
                    string linea = lines[i];
                    try
                    {
                        string[] DATA_SPLIT = linea.Split(new string[] { "\"", "\"" }, StringSplitOptions.RemoveEmptyEntries);
                        string classname = "";
                        // All color variants share one swf, so chair*2 and chair both become
                        // chair.swf, and the existence check in downloadFile fetches it only once.
                        if (DATA_SPLIT[4].Contains('*'))
                        {
                            classname = DATA_SPLIT[4].Split('*')[0];
                        }
                        else
                        {
                            classname = DATA_SPLIT[4];
                        }
                        classname += ".swf";
                        if (VarRead.GetVar("furni.revisionfolder") == "true")
                        {
                            if (!isUnderDownloads(thisDir + "dcr\\hof_furni\\" + DATA_SPLIT[6]))
                                continue;
                            Directory.CreateDirectory(thisDir + "dcr\\hof_furni\\" + DATA_SPLIT[6]);
                            downloadFile(SwfData.HofFurni + "/" + DATA_SPLIT[6] + "/" + classname,
                                thisDir + "dcr\\hof_furni\\" + DATA_SPLIT[6] + "\\" + classname, false);
                        }
                        else
                        {
                            // Without revision folders, all swf files go directly into hof_furni.
                            downloadFile(SwfData.HofFurni + "/" + DATA_SPLIT[6] + "/" + classname,
                                thisDir + "dcr\\hof_furni\\" + classname, false);
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form, folding any .. segments, and requires the target
        /// to start with the base plus a trailing separator, so a sibling such as Downloads2 does
        /// not match; case is ignored.
        /// </summary>
        private static bool isUnderDownloads(string path)
        {
            string basePath = Path.GetFullPath(thisDir);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Saves Url to Dir only if Dir lies under the current thisDir and the file does not exist
        /// yet; the counter rises only after a finished download.
        /// </summary>
        public void downloadFile(string Url, string Dir, bool try_ = true)
        {
            if (!isUnderDownloads(Dir))
            {
                Brain.Log.WriteWarning("[InvalidPath]-> " + Dir);
                return;
            }

            // Existing files are kept, so a continued release fetches only what is still missing.
            if (File.Exists(Dir))
                return;

            // With try_ true a WebException is logged as a warning; with false, any error goes to
            // the caller, where the furni loops catch it.
            if (try_)
            {
                try
                {
                    Brain.Log.WriteLine("[Downloading]-> " + Url, Cor.LG);
                    down.DownloadFile(Url, Dir);
                    Brain.Log.WriteLine("[Downloaded]-> " + Dir, Cor.Gr);
                    filesDownloaded++;
                }
                catch (WebException)
                {
                    Brain.Log.WriteWarning("[FileNotFound]-> " + Url);
                }
            }
            else
            {
                Brain.Log.WriteLine("[Downloading]-> " + Url, Cor.LG);
                down.DownloadFile(Url, Dir);
                Brain.Log.WriteLine("[Downloaded]-> " + Dir, Cor.Gr);
                filesDownloaded++;
            }
        }

        /// <summary>
        /// Picks the final release name, creates the folder tree when starting fresh, and ends by
        /// pointing thisDir at the release folder.
        /// </summary>
        public void organizeDirectories()
        {
            bool continuar = false;

            if (!Directory.Exists(thisDir))
            {
                Directory.CreateDirectory(thisDir);
            }

            /* Comprobate RELEASE_NAME */
            if (RELEASE_NAME == "")
            {
                // The hash input is only the current millisecond (0 to 999), so the name is ICON_
                // followed by 32 hex characters.
                RELEASE_NAME = "ICON_" + Core.Coding.md5(DateTime.Now.Millisecond.ToString());
            }

            /* Comprobate if RELEASE_NAME exists */
            if (Directory.Exists(thisDir + RELEASE_NAME))
            {
                Brain.Log.WriteLine("[Downloader]-> this ReleaseName already exists, you want to continue downloading? [y/n]", Cor.LG);
                Console.ForegroundColor = ConsoleColor.Gray;
                // Only s, y or yes continue into the existing folder; any other answer renames the
                // release instead.
                string answer = Console.ReadLine().ToLower();
                if (answer == "s" || answer == "y" || answer == "yes")
                {
                    continuar = true;
                }
                else continuar = false;

                if (!continuar)
                {
                    // Appends an underscore and the MD5 of the name plus the millisecond, giving a
                    // new folder name beside the existing one.
                    RELEASE_NAME += "_" + Core.Coding.md5(RELEASE_NAME + DateTime.Now.Millisecond);
                    Brain.Log.WriteWarning("    ╚>ReleaseName changed to " + RELEASE_NAME);
                }
            }

            /* Create Directories */
            string cd = thisDir + RELEASE_NAME + "\\";
            // When continuing, the existing folder is used as it is and no subfolders are created.
            if (!continuar)
            {
                Directory.CreateDirectory(cd);
                Directory.CreateDirectory(cd + "dcr");
                Directory.CreateDirectory(cd + "dcr\\hof_furni");
                Directory.CreateDirectory(cd + "dcr\\hof_furni\\icon");
                Directory.CreateDirectory(cd + "gamedata");
                if (VarRead.GetVar("download.swf.complete") == "true")
                {
                    // These extra folders exist only in complete mode, which is the mode that
                    // writes into localgordon.
                    Directory.CreateDirectory(cd + "dcr\\hof_furni\\ccts");
                    Directory.CreateDirectory(cd + "dcr\\hof_furni\\mp3");
                    Directory.CreateDirectory(cd + "localgordon");
                }
            }
            // From here on, every save path and containment check is relative to the release
            // folder, not to Downloads.
            thisDir = cd;
        }
    }
}
