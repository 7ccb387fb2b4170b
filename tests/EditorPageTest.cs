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

		[Test]
		public void OpenSaveAndReset()
		{
			string fileName = Script("a\nb\n");
			EditorPage page = new EditorPage();
			int nameChanges = 0;
			page.FileNameChanged += delegate { nameChanges++; };
			page.Open(fileName);
			Assert.AreEqual("a\nb\n", page.Text);
			Assert.AreEqual(Path.GetFileName(fileName), page.Title);
			Assert.AreEqual(1, nameChanges);
			Assert.IsFalse(page.CanUndo);
			page.Open(fileName + ".missing");
			Assert.AreEqual("a\nb\n", page.Text);

			page.Comment();
			Assert.IsTrue(page.Modified);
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
			for(int i = 1; i <= 150; i++) text += "line " + i + "\n";
			EditorPage page = new EditorPage(Script(text));
			string pdf = Path.GetTempFileName() + ".pdf";
			// The print dialog is modal: answer it as a user would, once it shows.
			GLib.Timeout.Add(200, delegate {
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
			Assert.AreEqual(PrintOperationResult.Apply, page.Print(null));
			StringAssert.Contains("/Count 3", File.ReadAllText(pdf));
		}
	}
}
