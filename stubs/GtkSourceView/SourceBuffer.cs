// Stand-in for GtkSourceView 2's Gtk# binding, which no registry here serves: a Gtk.TextBuffer with an
// undo history and the search that EditorPage calls. No syntax highlighting.
using System.Collections.Generic;
using Gtk;

namespace GtkSourceView
{
	public enum SourceSearchFlags
	{
		TextOnly = TextSearchFlags.TextOnly
	}

	public class SourceBuffer : Gtk.TextBuffer
	{
		// An edit as offsets in characters: text inserted at Start, or the text from Start to End deleted.
		private class Edit
		{
			public bool Insert;
			public int Start, End;
			public string Text;
		}

		private List<List<Edit>> undoSteps = new List<List<Edit>>();
		private List<List<Edit>> redoSteps = new List<List<Edit>>();
		// The open user action's step, null outside one.
		private List<Edit> action;
		private int notUndoable;
		private bool replaying;

		public bool HighlightSyntax { get; set; }
		public bool HighlightMatchingBrackets { get; set; }

		public SourceBuffer(SourceLanguage language) : base(new TextTagTable())
		{
			// Handlers run before the default one, so the buffer still holds the text that changes.
			this.InsertText += this.OnInserting;
			this.DeleteRange += this.OnDeleting;
			this.UserActionBegun += delegate { this.action = new List<Edit>(); };
			this.UserActionEnded += delegate { this.action = null; };
		}

		public bool CanUndo {
			get {
				return this.undoSteps.Count > 0;
			}
		}

		public bool CanRedo {
			get {
				return this.redoSteps.Count > 0;
			}
		}

		public void Undo()
		{
			this.Replay(this.undoSteps, this.redoSteps, true);
		}

		public void Redo()
		{
			this.Replay(this.redoSteps, this.undoSteps, false);
		}

		public void BeginNotUndoableAction()
		{
			this.notUndoable++;
		}

		public void EndNotUndoableAction()
		{
			if(--this.notUndoable == 0) {
				this.undoSteps.Clear();
				this.redoSteps.Clear();
			}
		}

		public bool ForwardSearch(TextIter start, string text, SourceSearchFlags flags, out TextIter matchStart, out TextIter matchEnd, TextIter limit)
		{
			return start.ForwardSearch(text, (TextSearchFlags)flags, out matchStart, out matchEnd, limit);
		}

		[GLib.ConnectBefore]
		private void OnInserting(object o, InsertTextArgs args)
		{
			int start = args.Pos.Offset;
			this.Record(new Edit { Insert = true, Start = start, End = start + System.Text.Encoding.UTF32.GetByteCount(args.Text) / 4, Text = args.Text });
		}

		[GLib.ConnectBefore]
		private void OnDeleting(object o, DeleteRangeArgs args)
		{
			this.Record(new Edit { Start = args.Start.Offset, End = args.End.Offset, Text = this.GetText(args.Start, args.End, true) });
		}

		private void Record(Edit edit)
		{
			if(this.replaying || this.notUndoable > 0) return;
			if(this.action == null) {
				this.undoSteps.Add(new List<Edit> { edit });
			} else {
				// A user action is one step, added with its first edit.
				if(this.action.Count == 0) this.undoSteps.Add(this.action);
				this.action.Add(edit);
			}
			this.redoSteps.Clear();
		}

		// Applies the last step of from, backwards when undoing, and moves it to to.
		private void Replay(List<List<Edit>> from, List<List<Edit>> to, bool undo)
		{
			if(from.Count == 0) return;
			List<Edit> step = from[from.Count - 1];
			from.RemoveAt(from.Count - 1);
			this.replaying = true;
			for(int i = 0; i < step.Count; i++) {
				Edit edit = step[undo ? step.Count - 1 - i : i];
				TextIter start = this.GetIterAtOffset(edit.Start);
				if(edit.Insert != undo) {
					this.Insert(ref start, edit.Text);
				} else {
					TextIter end = this.GetIterAtOffset(edit.End);
					this.Delete(ref start, ref end);
				}
				this.PlaceCursor(start);
			}
			this.replaying = false;
			to.Add(step);
		}
	}
}
