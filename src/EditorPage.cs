/*
 * A GTK text-editor tab that wraps a GtkSourceView buffer and view for one script file. It loads
 * and saves that file, tracks its name and modified flag, and runs clipboard, undo, print, indent,
 * comment and find/replace actions that the hosting window invokes. Buffer signals are forwarded
 * as the page's own TextChanged and SelectionChanged events, and FileNameChanged fires when Open,
 * Save or Reset changes the name. The constructor must run Build before CreateSourceView, because
 * the view is added to the scrolled window that Build creates.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using Gtk;
using GtkSourceView;

namespace DalvaLio.Gui
{
	[System.ComponentModel.ToolboxItem(true)]
	public class EditorPage : Gtk.Bin
	{
		#region Events

		/// <summary>
		/// Hosts subscribe to these to refresh titles, menus and status; each is raised through the
		/// matching virtual On method below, which does nothing when there are no subscribers.
		/// </summary>
		public event EventHandler FileNameChanged;
		public event EventHandler TextChanged;
		public event EventHandler SelectionChanged;

		protected virtual void OnFileNameChanged(EventArgs e)
		{
			if (FileNameChanged != null) FileNameChanged(this, e);
		}

		protected virtual void OnTextChanged(EventArgs e)
		{
			if (TextChanged != null) TextChanged(this, e);
		}

		protected virtual void OnSelectionChanged(EventArgs e)
		{
			if (SelectionChanged != null) SelectionChanged(this, e);
		}

		#endregion

		private GtkSourceView.SourceBuffer sourceBuffer;
		private GtkSourceView.SourceView sourceView;

		private string fileName;

		private Gtk.ScrolledWindow scrolledwindow1;
		
		// Properties
		
		public string FileName {
			get {
				return this.fileName;
			}
			// Raises FileNameChanged only on a real change, so setting null twice in a row (for
			// example, Reset on an unsaved page) fires nothing.
			private set {
				if(value != this.fileName) {
					this.fileName = value;
					OnFileNameChanged(EventArgs.Empty);
				}
			}
		}

		public string Title {
			get {
				// Null and empty names both mean the page has never been opened or saved.
				if(string.IsNullOrEmpty(this.fileName)) return "New Script";
				return System.IO.Path.GetFileName(this.fileName);
			}
		}

		public string Text {
			get {
				return this.sourceBuffer.Text;
			}
		}

		public bool Modified {
			get {
				return this.sourceBuffer.Modified;
			}
		}
		
		public bool CanUndo {
			get {
				return this.sourceBuffer.CanUndo;
			}
		}
		
		public bool CanRedo {
			get {
				return this.sourceBuffer.CanRedo;
			}
		}
		
		public bool HasSelection {
			get {
				return this.sourceBuffer.HasSelection;
			}
		}
		
		public int CharCount {
			get {
				return this.sourceBuffer.CharCount;
			}
		}

		/// <summary>
		/// Build creates scrolledwindow1, which CreateSourceView needs; swapping these calls would
		/// leave the view with no container.
		/// </summary>
		public EditorPage()
		{
			this.Build();
			CreateSourceView();
		}
		
		public EditorPage(string fileName):this()
		{
			this.Open(fileName);
		}
		
		/// <summary>
		/// Clearing inside a not-undoable action drops the undo history, so a fresh page cannot be
		/// undone back into the old text.
		/// </summary>
		public void Reset()
		{
			this.sourceBuffer.BeginNotUndoableAction();
			this.sourceBuffer.Clear();
			this.sourceBuffer.EndNotUndoableAction();
			this.sourceBuffer.Modified = false;
			this.FileName = null;
		}
		
		public void Open(string fileName)
		{
			this.sourceBuffer.BeginNotUndoableAction();
			try {
				using(StreamReader sr = File.OpenText(fileName)) {
					this.sourceBuffer.Text = sr.ReadToEnd();
				}
			} catch(Exception e) {
				Console.Error.WriteLine(e);
				this.sourceBuffer.EndNotUndoableAction();
				return;
			}
			this.sourceBuffer.EndNotUndoableAction();
			this.sourceBuffer.PlaceCursor(this.sourceBuffer.StartIter);
			this.sourceBuffer.Modified = false;
			this.FileName = fileName;
		}
		
		public void Save(string fileName)
		{
			try {
				using(StreamWriter sw = File.CreateText(fileName)) {
					sw.Write(this.sourceBuffer.Text);
				}
			} catch(Exception e) {
				Console.WriteLine(e);
				return;
			}
			this.sourceBuffer.Modified = false;
			this.FileName = fileName;
		}
		
		public PrintOperationResult Print(Gtk.Window parent)
		{
			SourcePrintCompositor compositor = new SourcePrintCompositor(this.sourceBuffer) {
				WrapMode = WrapMode.Word,
				HighlightSyntax = true,
				PrintLineNumbers = 1,
				PrintHeader = true,
				PrintFooter = true
			};

			PrintOperation operation = new PrintOperation();
			
			// Paginate returns false until every page is laid out, so the loop runs pagination to
			// completion before NPages is set and the dialog draws anything.
			operation.BeginPrint += delegate(object o, BeginPrintArgs args) {
				while(compositor.Paginate(args.Context) == false) ;
				operation.NPages = compositor.NPages;
			};
			
			operation.DrawPage += delegate(object o, DrawPageArgs args) {
				compositor.DrawPage(args.Context, args.PageNr);
			};

			return operation.Run(PrintOperationAction.PrintDialog, parent);
		}
		
		public void Undo()
		{
			this.sourceBuffer.Undo();
			// Raised here as well as through the buffer's Changed handler, so listeners see undo
			// and redo even if the buffer raises no Changed for them.
			OnTextChanged(EventArgs.Empty);
		}
		
		public void Redo()
		{
			this.sourceBuffer.Redo();
			OnTextChanged(EventArgs.Empty);
		}
		
		public void Cut(Gtk.Clipboard clipboard)
		{
			this.sourceBuffer.CutClipboard(clipboard, true);
		}
		
		public void Copy(Gtk.Clipboard clipboard)
		{
			this.sourceBuffer.CopyClipboard(clipboard);
		}
		
		public void Paste(Gtk.Clipboard clipboard)
		{
			this.sourceBuffer.PasteClipboard(clipboard);
		}
		
		public void Clear()
		{
			this.sourceBuffer.DeleteSelection(true, true);
		}
		
		public void SelectAll()
		{
			this.sourceBuffer.SelectRange(this.sourceBuffer.StartIter, this.sourceBuffer.EndIter);
		}
		
		/// <summary>
		/// Without a selection both bounds sit at the cursor, so only the cursor's line is
		/// indented; BeginUserAction groups all the inserted tabs into one undo step.
		/// </summary>
		public void IndentIn()
		{
			Gtk.TextIter start, end;
			this.sourceBuffer.GetSelectionBounds(out start, out end);
			
			int startLine = start.Line;
			int endLine = end.Line;
			
			this.sourceBuffer.BeginUserAction();
			for(int i = startLine; i <= endLine; i++) {
				Gtk.TextIter iter = this.sourceBuffer.GetIterAtLine(i);
				this.sourceBuffer.Insert(ref iter, "\t");
			}
			this.sourceBuffer.EndUserAction();
		}
		
		public void IndentOut()
		{
			Gtk.TextIter start, end;
			this.sourceBuffer.GetSelectionBounds(out start, out end);
			
			int startLine = start.Line;
			int endLine = end.Line;
			
			this.sourceBuffer.BeginUserAction();
			for(int i = startLine; i <= endLine; i++) {
				Gtk.TextIter startInLine = this.sourceBuffer.GetIterAtLine(i);
				// Looks at only the first character of each line, so "\t\tx" becomes "\tx" and a
				// line indented with spaces is left unchanged.
				Gtk.TextIter endInLine = this.sourceBuffer.GetIterAtOffset(startInLine.Offset + 1);
				if(this.sourceBuffer.GetText(startInLine, endInLine, true) == "\t") {
					this.sourceBuffer.Delete(ref startInLine, ref endInLine);
				}
			}
			this.sourceBuffer.EndUserAction();
		}
		
		/// <summary>
		/// The range is inclusive of the end bound's line, so a selection ending at column 0 of the
		/// next line also comments that line.
		/// </summary>
		public void Comment()
		{
			Gtk.TextIter start, end;
			this.sourceBuffer.GetSelectionBounds(out start, out end);
			
			int startLine = start.Line;
			int endLine = end.Line;
			
			this.sourceBuffer.BeginUserAction();
			for(int i = startLine; i <= endLine; i++) {
				Gtk.TextIter iter = this.sourceBuffer.GetIterAtLine(i);
				this.sourceBuffer.Insert(ref iter, "//");
			}
			this.sourceBuffer.EndUserAction();
		}
		
		public void Uncomment()
		{
			Gtk.TextIter start, end;
			this.sourceBuffer.GetSelectionBounds(out start, out end);
			
			int startLine = start.Line;
			int endLine = end.Line;
			
			this.sourceBuffer.BeginUserAction();
			
			for(int i = startLine; i <= endLine; i++) {
				Gtk.TextIter iterStart = this.sourceBuffer.GetIterAtLine(i);
				// CharsInLine counts the line's terminator too, so iterEnd lies at the start of
				// the next line.
				Gtk.TextIter iterEnd = this.sourceBuffer.GetIterAtOffset(iterStart.Offset + iterStart.CharsInLine);
				string lineText = this.sourceBuffer.GetText(iterStart, iterEnd, true);
				if(lineText.TrimStart().StartsWith("//")) {
					Gtk.TextIter s, e;
					// Deletes only the first "//" on the line and keeps the leading whitespace, so
					// "  //x" becomes "  x".
					this.sourceBuffer.ForwardSearch(iterStart, "//", SourceSearchFlags.TextOnly, out s, out e, iterEnd);
					this.sourceBuffer.Delete(ref s, ref e);
				}
			}

			this.sourceBuffer.EndUserAction();
		}
		
		public bool Find(string word, bool matchCase, bool entireWord, bool backward, bool wrapAround)
		{
			string text = this.sourceBuffer.Text;
			string escapedWord = Regex.Escape(word);
			// The word is escaped so characters such as "." or "(" match literally; \b then limits
			// the match to whole words.
			string pattern = entireWord ? "\\b" + escapedWord + "\\b" : escapedWord;
			int offset;
			
			Gtk.TextIter matchStart, matchEnd;
			// Create iterators for the current selection
			this.sourceBuffer.GetSelectionBounds(out matchStart, out matchEnd);
			
			// We use a regex for perfomance
			RegexOptions options = RegexOptions.Multiline;
			if(matchCase == false) {
				options |= RegexOptions.IgnoreCase;
			}
			if(backward) {
				options |= RegexOptions.RightToLeft;
			}
			Regex regex = new Regex(pattern, options);
			
			// Calculation for the offset
			offset = backward ? matchStart.Offset : matchEnd.Offset;
			
			// Match using regex
			Match match = regex.Match(text, offset);
				
			if(match.Success == false && wrapAround) {
				// Searching again with no start offset restarts at the beginning of the text, or
				// at the end when RightToLeft is set.
				match = regex.Match(text);
			}
			if(match.Success == false) {
				return false;
			}
			
			matchStart = this.sourceBuffer.GetIterAtOffset(match.Index);
			matchEnd = this.sourceBuffer.GetIterAtOffset(match.Index + match.Length);
			
			// Select the text
			this.sourceBuffer.SelectRange(matchStart, matchEnd);

			// Scroll to the iter
			this.sourceView.ScrollToIter(backward ? matchStart : matchEnd, 0.0, false, 0.0, 0.0);

			return true;
		}
		
		public void Replace(string newWord)
		{
			Gtk.TextIter start, end;
			// Does nothing when nothing is selected; Delete moves start back to the deletion
			// point, where the new text is inserted.
			if(this.sourceBuffer.GetSelectionBounds(out start, out end)) {
				this.sourceBuffer.Delete(ref start, ref end);
				this.sourceBuffer.Insert(ref start, newWord);
			}
		}
		
		private void CreateSourceView()
		{
			SourceLanguageManager manager = new SourceLanguageManager();
			
			List<string> searchPath = new List<string>(manager.SearchPath);
			// Adds the executable's directory to the search path so a "dalvalio" language
			// definition shipped next to the program can be found.
			searchPath.Add(MainClass.GetExecutableDir());
			manager.SearchPath = searchPath.ToArray();
			
			// The "dalvalio" language definition is looked up on the extended search path above.
			SourceLanguage dalvaLio = manager.GetLanguage("dalvalio");
						
			this.sourceBuffer = new SourceBuffer(dalvaLio) {
				HighlightSyntax = true,
				HighlightMatchingBrackets = true
			};
			
			this.sourceBuffer.Changed += delegate(object sender, EventArgs e) {
				OnTextChanged(EventArgs.Empty);
			};
			
			// MarkSet fires for every mark, including plain cursor moves, so SelectionChanged is
			// raised far more often than the selection itself changes.
			this.sourceBuffer.MarkSet += delegate(object o, MarkSetArgs args) {
				OnSelectionChanged(EventArgs.Empty);
			};
			
			this.sourceView = new SourceView(this.sourceBuffer) {
				TabWidth = 4,
				AutoIndent = true,
				ShowLineMarks = true,
				ShowLineNumbers = true,
			};

			this.scrolledwindow1.Add(this.sourceView);
			// Shown on its own because Build's ShowAll ran before the view existed.
			this.sourceView.Show();
		}

		protected virtual void Build()
		{
			Stetic.Gui.Initialize(this);
			Stetic.BinContainer.Attach(this);
			this.Name = "DalvaLio.Gui.EditorPage";
			
			this.scrolledwindow1 = new Gtk.ScrolledWindow();
			this.scrolledwindow1.CanFocus = true;
			this.scrolledwindow1.Name = "scrolledwindow1";
			this.scrolledwindow1.ShadowType = ShadowType.In;
			this.Add(this.scrolledwindow1);
			
			if(this.Child != null) {
				this.Child.ShowAll();
			}
			// The page starts hidden, so the owner has to show it after adding it.
			this.Hide();
		}
	}
}
