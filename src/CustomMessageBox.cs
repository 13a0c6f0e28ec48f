/*
 * Builds the dialog's controls in code at fixed pixel positions and shows it modally from the
 * constructor, so creating one blocks the caller until the dialog closes. The URL is kept in a
 * field because the link handler runs later and hands it to Form1.open_on_desktop.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
namespace apcdemo
{
	// A modal message box with an image, a text, a link and OK: its constructor shows it.
	public class CustomMessageBox : System.Windows.Forms.Form
	{
		private String link_url;

		public CustomMessageBox(String title, String text, String image, String url)
		{
			link_url = url;
			PictureBox picture_box = new PictureBox();
			// The image name is resolved against the program's folder, not the working directory;
			// a missing file makes Image.FromFile throw before anything is shown.
			picture_box.Image = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, image));
			picture_box.Location = new Point(12, 12);
			picture_box.Size = new Size(48, 48);
			picture_box.SizeMode = PictureBoxSizeMode.Zoom;
			Label label_text = new Label();
			label_text.Location = new Point(72, 12);
			label_text.Size = new Size(300, 60);
			label_text.Text = text;
			LinkLabel label_link = new LinkLabel();
			label_link.AutoSize = true;
			label_link.Location = new Point(72, 78);
			label_link.Text = url;
			label_link.LinkClicked += new LinkLabelLinkClickedEventHandler(label_link_LinkClicked);
			Button button_ok = new Button();
			button_ok.DialogResult = DialogResult.OK;
			button_ok.Location = new Point(297, 106);
			button_ok.Text = "OK";
			// Enter presses OK, whose DialogResult closes the modal form without a handler, and
			// the tests find and press dialogs through AcceptButton.
			this.AcceptButton = button_ok;
			this.ClientSize = new Size(384, 141);
			this.Controls.AddRange(new Control[] { picture_box, label_text, label_link, button_ok });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = title;
			this.ShowDialog();
		}

		private void label_link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Form1.open_on_desktop(link_url);
		}
	}
}
