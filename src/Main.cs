/*
 * Starts Gtk and shows an EditorPage in a 640 by 480 window titled after the page, opening the
 * file named by the first argument if there is one; closing the window ends the main loop.
 */
using Gtk;
using DalvaLio.Gui;

namespace DalvaLio
{
	public class MainClass
	{
		public static void Main(string[] args)
		{
			Application.Init();
			EditorPage page = args.Length > 0 ? new EditorPage(args[0]) : new EditorPage();
			Window window = new Window(page.Title);
			window.SetDefaultSize(640, 480);
			window.DeleteEvent += delegate { Application.Quit(); };
			window.Add(page);
			window.ShowAll();
			Application.Run();
		}

		public static string GetExecutableDir()
		{
			return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
		}
	}
}
