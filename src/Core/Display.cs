/*
 * Console output helper with a short color enum: Write maps each Cor value to a ConsoleColor,
 * prints the text, then sets the foreground to Black, so callers that read input reset it to Gray
 * first. The constructor sets the title and window size and clears the screen, so it must run
 * before any other output. WriteWarning prints in blue, and WriteError prints in red, waits for a
 * key and ends the process.
 */
using System;

namespace SwfDownloader.Core
{
	public enum Cor
	{
		W = 0,
		B = 1,
		R = 2,
		Y = 3,
		G = 4,
		Bk = 5,
		Gr = 6,
		LG = 7
	}

	class Display
	{
		/// <summary>
		/// Static, so a second Display would overwrite the stored title and version of the first.
		/// </summary>
		private static string VER;
		private static string TITLE;
		
		public Display(string v, string t)
		{
			VER = v;
			TITLE = t;
			
			Console.Title = TITLE + " V" + VER;
			try
			{
				// The window is set to 100 columns, which is the width of the bar BrFlag draws.
				Console.WindowWidth = 100;
				Console.WindowHeight = 35;
			}
			catch (NotSupportedException) { } // a console that cannot be resized keeps its size
			Console.BackgroundColor = ConsoleColor.Black;
			Console.ForegroundColor = ConsoleColor.Gray;
			Console.Clear();
		}
		
		/// <summary>
		/// Cor.G, the default, maps to DarkGray and Cor.LG to Gray; Cor values outside the switch
		/// keep the current color.
		/// </summary>
		public void Write(string i, Cor c = Cor.G, string s = "")
		{
            switch (c)
            {
                case Cor.W:
                    Console.ForegroundColor = ConsoleColor.White;
                    break;
                case Cor.B:
                    Console.ForegroundColor = ConsoleColor.Blue;
                    break;
                case Cor.R:
                    Console.ForegroundColor = ConsoleColor.Red;
                    break;
                case Cor.Y:
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    break;
                case Cor.G:
                    Console.ForegroundColor = ConsoleColor.DarkGray;
                    break;
                case Cor.LG:
                    Console.ForegroundColor = ConsoleColor.Gray;
                    break;
                case Cor.Bk:
                    Console.ForegroundColor = ConsoleColor.Black;
                    break;
                case Cor.Gr:
                    Console.ForegroundColor = ConsoleColor.DarkGreen;
                    break;
            }
            Console.Write(i);
            // Every write ends with the foreground set to Black, so the next writer must choose a
            // color itself.
            Console.ForegroundColor = ConsoleColor.Black;
		}
		
		public void WriteLine(string i = "", Cor c = Cor.G)
		{
			Write(i + "\n", c, "");
		}

        public void WriteWarning(string i = "")
        {
            Write(i + "\n", Cor.B, "");
        }

        public void WriteError(string i = "", string exceptionMsg = "", bool fatal = false)
        {
            // The exception text is printed on its own line below the message.
            Write(i + "\n" + exceptionMsg + "\n", Cor.R, "");
            Console.ReadKey();
            // Exits with code 0 after the key press.
            Environment.Exit(0);
        }

        public void BrFlag()
        {
            Console.ForegroundColor = ConsoleColor.DarkGreen;
            // 60 green, 20 yellow and 20 blue blocks make one 100-character bar, followed by a
            // line break.
            for (int i = 0; i < 60; i++)
            {
                Console.Write("█");
            }
            Console.ForegroundColor = ConsoleColor.Yellow;
            for (int i = 0; i < 20; i++)
            {
                Console.Write("█");
            }
            Console.ForegroundColor = ConsoleColor.Blue;
            for (int i = 0; i < 20; i++)
            {
                Console.Write("█");
            }
            this.WriteLine();
        }
	}
}
