/*
 * NUnit tests that drive EditorPage through its public calls, mostly on pages opened from a
 * temporary file that Script writes. Gtk is initialised once for the whole fixture. Results are
 * read back through Text, the undo and redo flags and the clipboards. Tests that depend on
 * asynchronous Gtk work run pending events or answer a modal dialog from a timeout.
 */
using System;
using System.IO;
using Gtk;
using NUnit.Framework;
using DalvaLio.Gui;

namespace DalvaLio.Tests
{
	[TestFixture]
	public class EditorPageTest
	{
		[TestFixtureSetUp]
		public void InitGtk()
		{
			Application.Init();
		}

		private static string Script(string text)
		{
			string fileName = Path.GetTempFileName();
			File.WriteAllText(fileName, text);
			return fileName;
		}

		/// <summary>
		/// Reads the selection by copying it to the primary clipboard; WaitForText blocks until the
		/// text arrives.
		/// </summary>
		private static string Selected(EditorPage page)
		{
			Clipboard clipboard = Clipboard.Get(Gdk.Selection.Primary);
			page.Copy(clipboard);
			return clipboard.WaitForText();
		}

		[Test]
		public void OpenSaveAndReset()
		{
			string fileName = Script("a\nb\n");
			EditorPage page = new EditorPage();
			// Counts FileNameChanged, so that each successful Open and Reset is shown to raise it
			// exactly once.
			int nameChanges = 0;
			page.FileNameChanged += delegate { nameChanges++; };
			page.Open(fileName);
			Assert.AreEqual("a\nb\n", page.Text);
			Assert.AreEqual(Path.GetFileName(fileName), page.Title);
			Assert.AreEqual(1, nameChanges);
			Assert.IsFalse(page.CanUndo);

			page.Comment();
			Assert.IsTrue(page.Modified);
			// A file that can't be read or written leaves the name and the unsaved edit as they were.
			page.Open(fileName + ".missing");
			page.Save(Path.Combine(fileName + ".missing", "a.dl"));
			Assert.AreEqual("//a\nb\n", page.Text);
			Assert.IsTrue(page.Modified);
			Assert.AreEqual(fileName, page.FileName);
			string saved = fileName + ".dl";
			page.Save(saved);
			Assert.AreEqual("//a\nb\n", File.ReadAllText(saved));
			Assert.IsFalse(page.Modified);
			Assert.AreEqual(saved, page.FileName);

			nameChanges = 0;
			page.Reset();
			Assert.AreEqual("", page.Text);
			Assert.AreEqual("New Script", page.Title);
			Assert.IsFalse(page.CanUndo);
			Assert.AreEqual(1, nameChanges);
		}

		[Test]
		public void UndoAndRedo()
		{
			EditorPage page = new EditorPage(Script("\ta\nb"));
			// IndentOut removes the tab, then Comment adds // to both lines, so the two Undo calls
			// below take back one step each.
			page.SelectAll();
			page.IndentOut();
			page.Comment();
			Assert.AreEqual("//a\n//b", page.Text);

			// The comment on both lines is one step.
			int textChanges = 0;
			page.TextChanged += delegate { textChanges++; };
			page.Undo();
			Assert.AreEqual("a\nb", page.Text);
			Assert.Greater(textChanges, 0);
			page.Undo();
			Assert.AreEqual("\ta\nb", page.Text);
			Assert.IsFalse(page.CanUndo);
			page.Redo();
			Assert.AreEqual("a\nb", page.Text);
			Assert.IsTrue(page.CanUndo);
			Assert.IsTrue(page.CanRedo);

			// A new edit empties the redo history.
			page.Comment();
			Assert.IsFalse(page.CanRedo);
		}

		[Test]
		public void PrintToPdf()
		{
			string text = "";
			// 150 lines, for which the PDF's page tree must report three pages.
			for(int i = 1; i <= 150; i++) text += "line " + i + "\n";
			EditorPage page = new EditorPage(Script(text));
			string pdf = Path.GetTempFileName() + ".pdf";
			// The print dialog is modal: answer it as a user would, once it shows.
			GLib.Timeout.Add(200, delegate {
				// Runs every 200 ms: returning true keeps polling until the dialog shows, and
				// false stops the timeout once the dialog is answered.
				foreach(Window window in Window.ListToplevels()) {
					PrintUnixDialog dialog = window as PrintUnixDialog;
					if(dialog == null) continue;
					PrintSettings settings = new PrintSettings();
					settings.Printer = "Print to File";
					settings.Set("output-uri", new Uri(pdf).AbsoluteUri);
					dialog.Settings = settings;
					dialog.Respond(ResponseType.Ok);
					return false;
				}
				return true;
			});
			// Print blocks in the modal dialog until the timeout answers it with OK, which gives
			// Apply.
			Assert.AreEqual(PrintOperationResult.Apply, page.Print(null));
			StringAssert.Contains("/Count 3", File.ReadAllText(pdf));
		}

		[Test]
		public void CutCopyAndPaste()
		{
			EditorPage page = new EditorPage(Script("one\ntwo\n"));
			Clipboard clipboard = Clipboard.Get(Gdk.Selection.Clipboard);
			// Find selects its match, so the Copy and Cut that follow act on it.
			page.Find("one", true, true, false, false);
			page.Copy(clipboard);
			Assert.AreEqual("one", clipboard.WaitForText());
			page.Find("two", true, true, false, false);
			page.Cut(clipboard);
			Assert.AreEqual("one\n\n", page.Text);
			page.Paste(clipboard);
			page.Paste(clipboard);
			while(Application.EventsPending()) Application.RunIteration();
			Assert.AreEqual("one\ntwotwo\n", page.Text);
		}

		[Test]
		public void SelectAllAndClear()
		{
			EditorPage page = new EditorPage(Script("one\ntwo"));
			Assert.IsFalse(page.HasSelection);
			page.SelectAll();
			Assert.IsTrue(page.HasSelection);
			// "one", the newline and "two" make 7 characters.
			Assert.AreEqual(7, page.CharCount);
			page.Clear();
			Assert.AreEqual("", page.Text);
		}

		[Test]
		public void IndentInAndOut()
		{
			EditorPage page = new EditorPage(Script("a\n  b\n\tc\nd"));
			page.SelectAll();
			page.IndentIn();
			Assert.AreEqual("\ta\n\t  b\n\t\tc\n\td", page.Text);
			// Each IndentOut takes at most one leading tab off a line, so the second call removes
			// c's last tab while the spaces before b stay.
			page.IndentOut();
			page.IndentOut();
			Assert.AreEqual("a\n  b\nc\nd", page.Text);
		}

		[Test]
		public void CommentAndUncomment()
		{
			EditorPage page = new EditorPage(Script("a\n\t//b\nc"));
			page.SelectAll();
			page.Comment();
			Assert.AreEqual("//a\n//\t//b\n//c", page.Text);
			// Comment puts // at the very start of each line, even before the tab. Each Uncomment
			// removes one //, found after any leading whitespace, so two calls strip both from the
			// second line.
			page.Uncomment();
			page.Uncomment();
			Assert.AreEqual("a\n\tb\nc", page.Text);
		}

		[Test]
		public void Find()
		{
			EditorPage page = new EditorPage(Script("cat\nconcat Cat\n"));
			int selections = 0;
			page.SelectionChanged += delegate { selections++; };
			// By the cases below, the flags are match case, whole word, backwards and wrap around,
			// and each search starts from the current selection.
			Assert.IsTrue(page.Find("cat", true, true, false, false));
			Assert.AreEqual("cat", Selected(page));
			Assert.Greater(selections, 0);
			// Neither "concat" nor "Cat" is the whole word with its case.
			Assert.IsFalse(page.Find("cat", true, true, false, false));
			Assert.IsTrue(page.Find("cat", true, false, false, false));
			Assert.IsTrue(page.Find("CAT", false, true, false, false));
			Assert.AreEqual("Cat", Selected(page));
			// Searching forward with wrap from Cat comes round to the first cat, and searching
			// backwards with wrap from there comes round to Cat.
			Assert.IsTrue(page.Find("cat", true, true, false, true));
			Assert.AreEqual("cat", Selected(page));
			Assert.IsTrue(page.Find("cat", false, true, true, true));
			Assert.AreEqual("Cat", Selected(page));
			Assert.IsTrue(page.Find("cat", true, true, true, false));
			Assert.AreEqual("cat", Selected(page));
			Assert.IsFalse(page.Find("dog", false, false, false, true));
		}

		[Test]
		public void Replace()
		{
			EditorPage page = new EditorPage(Script("one two\nthree"));
			// With nothing selected Replace changes nothing; once Find selects "two", that
			// selection is replaced.
			page.Replace("2");
			Assert.AreEqual("one two\nthree", page.Text);
			page.Find("two", true, true, false, false);
			page.Replace("2");
			Assert.AreEqual("one 2\nthree", page.Text);
		}
	}
}
