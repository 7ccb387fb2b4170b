// Stand-in for GtkSourceView 2's Gtk# binding: a plain Gtk.TextView that keeps the source view's
// settings. No line numbers or marks on screen.
namespace GtkSourceView
{
	public class SourceView : Gtk.TextView
	{
		public uint TabWidth { get; set; }
		public bool AutoIndent { get; set; }
		public bool ShowLineMarks { get; set; }
		public bool ShowLineNumbers { get; set; }

		public SourceView(SourceBuffer buffer) : base(buffer)
		{
		}
	}
}
