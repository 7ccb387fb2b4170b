// Stand-in for GtkSourceView 2's Gtk# binding: the print compositor's settings. Printing itself is not
// done yet.
using Gtk;

namespace GtkSourceView
{
	public class SourcePrintCompositor
	{
		public WrapMode WrapMode { get; set; }
		public bool HighlightSyntax { get; set; }
		public uint PrintLineNumbers { get; set; }
		public bool PrintHeader { get; set; }
		public bool PrintFooter { get; set; }
		public int NPages { get; private set; }

		public SourcePrintCompositor(SourceBuffer buffer)
		{
		}

		public bool Paginate(PrintContext context)
		{
			return true;
		}

		public void DrawPage(PrintContext context, int pageNr)
		{
		}
	}
}
