// Stand-in for GtkSourceView 2's Gtk# binding: finds a language definition by its file name in the
// search path. The definition itself is not read, as the stand-in highlights nothing.
using System.IO;

namespace GtkSourceView
{
	public class SourceLanguage
	{
	}

	public class SourceLanguageManager
	{
		public string[] SearchPath { get; set; }

		public SourceLanguageManager()
		{
			this.SearchPath = new string[0];
		}

		public SourceLanguage GetLanguage(string id)
		{
			foreach(string dir in this.SearchPath) {
				if(File.Exists(Path.Combine(dir, id + ".lang"))) return new SourceLanguage();
			}
			return null;
		}
	}
}
