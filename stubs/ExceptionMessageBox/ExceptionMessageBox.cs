// Stand-in for ExceptionMessageBox of Microsoft.ExceptionMessageBox.dll (SQL Server client tools),
// with the members that Start calls: a small dialog with the message and, under it, the
// messages of the inner exceptions.
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Microsoft.SqlServer.MessageBox
{
	public class ExceptionMessageBox
	{
		private readonly Exception exception;

		public ExceptionMessageBox(Exception exception)
		{
			this.exception = exception;
			Text = exception.Message;
		}

		public ExceptionMessageBox(string text)
		{
			Text = text;
		}

		public string Text { get; set; }
		public string Caption { get; set; } = Path.GetFileNameWithoutExtension(Application.ExecutablePath);

		public DialogResult Show(IWin32Window owner)
		{
			var details = new StringBuilder();
			for (var e = exception?.InnerException; e != null; e = e.InnerException)
				details.AppendLine(e.Message);
			using (var form = new Form())
			{
				form.Text = Caption;
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MinimizeBox = form.MaximizeBox = false;
				form.StartPosition = FormStartPosition.CenterScreen;
				var icon = new PictureBox { Image = SystemIcons.Error.ToBitmap(), Location = new Point(12, 12), Size = new Size(32, 32) };
				Func<string, Size> measure = s => TextRenderer.MeasureText(s, form.Font, new Size(420, 0), TextFormatFlags.WordBreak) + new Size(4, 4);
				var message = new Label { Text = Text, Size = measure(Text), Location = new Point(56, 12) };
				var detail = new Label { Text = details.ToString(), Size = measure(details.ToString()) };
				var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
				form.Controls.AddRange(new Control[] { icon, message, detail, ok });
				detail.Location = new Point(56, Math.Max(message.Bottom, icon.Bottom) + 8);
				var width = Math.Max(Math.Max(message.Right, detail.Right), 240) + 12;
				ok.Location = new Point(width - ok.Width, detail.Bottom + 12);
				form.ClientSize = new Size(width + 12, ok.Bottom + 12);
				form.AcceptButton = form.CancelButton = ok;
				// Once on the screen, the box also writes what it shows to the error stream, for runs without a screen.
				form.Shown += (s, e) => Console.Error.WriteLine("ExceptionMessageBox: {0}: {1} {2}", Caption, Text, details.ToString().Trim());
				return form.ShowDialog(owner);
			}
		}
	}
}
