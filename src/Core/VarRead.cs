/*
 * Reads key=value lines from a settings file into a static dictionary and answers lookups by
 * exact, case-sensitive key. Load must run before GetVar, and both end the process through
 * Display.WriteError if the file cannot be read or a key is missing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using SwfDownloader;
using SwfDownloader.Core;

namespace SwfDownloader.Core
{	
	class VarRead
	{
		public static Dictionary<string, string> VarMap;
		public static void Load(string file)
		{
			VarMap = new Dictionary<string, string>();
			
			string[] LINES = new string[0];
			try
			{
				LINES = File.ReadAllLines(file);	
			}
			catch(Exception e)
			{
				Brain.Log.WriteError("[VarRead("+file+")]" + e.Message, e.ToString(), false);
			}
			foreach(string line in LINES)
			{
				// Lines starting with ', // or #, and lines without =, are skipped; leading spaces
				// are not trimmed, so an indented # line is still read.
				if(line.StartsWith("'") || line.StartsWith("//") || line.StartsWith("#")
				   || !line.Contains("="))
				{
					continue;
				}
				
				string[] SPLIT = line.Split('=');
				string key = SPLIT[0];
				string cont = "";
				
				for(int i = 1; i < SPLIT.Length; i++)
				{
					if(i > 1)
						cont += "=";
					cont += (SPLIT[i]);
				}
				// If a key appears more than once, the first value is kept.
				if(!VarMap.ContainsKey(key))
					VarMap.Add(key, cont);
			}
		}

        public static string GetVar(string k)
        {
            if (null == VarMap)
            {
                Brain.Log.WriteError("[VarRead(" + k + ")] VarReader is not loaded yet; Use VarRead.Load(file)", "", false);
                return null;
            }
            else
            {
                if (VarMap.ContainsKey(k))
                    return VarMap[k];
                else
                {
                    Brain.Log.WriteError("[VarRead(" + k + ")] key not found in Config File", "", false);
                    return null;
                }
            }
        }
    }
}
