// Stand-in for GtkSourceView 2's Gtk# binding: prints the buffer's text in pages of lines, with line
// numbers. No highlighting, header, footer or wrapping.
using System;
using Gtk;

namespace GtkSourceView
{
	public class SourcePrintCompositor
	{
		private SourceBuffer buffer;
		private string[] lines;
		private int linesPerPage;
		private double lineHeight;

		public WrapMode WrapMode { get; set; }
		public bool HighlightSyntax { get; set; }
		public uint PrintLineNumbers { get; set; }
		public bool PrintHeader { get; set; }
		public bool PrintFooter { get; set; }
		public int NPages { get; private set; }

		public SourcePrintCompositor(SourceBuffer buffer)
		{
			this.buffer = buffer;
		}

		/// <summary>
		/// Splits the whole text into pages in one call and always returns true, whereas the
		/// library's compositor may paginate in chunks, returning false until the last call.
		/// </summary>
		public bool Paginate(PrintContext context)
		{
			this.lines = this.buffer.Text.Split('\n');
			int width, height;
			this.CreateLayout(context, "0").GetPixelSize(out width, out height);
			this.lineHeight = height;
			this.linesPerPage = Math.Max(1, (int)(context.Height / height));
			this.NPages = (this.lines.Length + this.linesPerPage - 1) / this.linesPerPage;
			return true;
		}

		public void DrawPage(PrintContext context, int pageNr)
		{
			int first = pageNr * this.linesPerPage;
			int digits = this.lines.Length.ToString().Length;
			Cairo.Context cairo = context.CairoContext;
			for(int i = first; i < Math.Min(first + this.linesPerPage, this.lines.Length); i++) {
				string number = "";
				if(this.PrintLineNumbers > 0) {
					number = ((i + 1) % this.PrintLineNumbers == 0 ? (i + 1).ToString() : "").PadLeft(digits) + " ";
				}
				cairo.MoveTo(0, (i - first) * this.lineHeight);
				Pango.CairoHelper.ShowLayout(cairo, this.CreateLayout(context, number + this.lines[i]));
			}
		}

		private Pango.Layout CreateLayout(PrintContext context, string text)
		{
			Pango.Layout layout = context.CreatePangoLayout();
			layout.FontDescription = Pango.FontDescription.FromString("Monospace 10");
			layout.SetText(text);
			return layout;
		}
	}
}
