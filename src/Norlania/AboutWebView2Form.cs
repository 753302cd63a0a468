/*
 * Builds an auto-sized, fixed-border About dialog entirely in code. It is one column holding a
 * logo, a title and version label, optionally two link labels filled from the project settings,
 * and an Ok button. Link makes each clickable label and passes its target to Process.Start when it
 * is clicked; the dialog keeps no state beyond its controls.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Norlania
{
    /// <summary>
    /// The About box: the project's about logo (the program's logo when the project names none),
    /// the window title and version and, when asked for, the support site and mail of the
    /// project settings as links.
    /// </summary>
    public class AboutWebView2Form : Form
    {
        public AboutWebView2Form(AppSettings app_set, bool show_support)
        {
            Font = SystemFonts.MessageBoxFont;
            Icon = ControlUtils.GuiIcon();
            Text = "About " + app_set.ProjectWinTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // The form grows and shrinks to fit the table, so no size is set anywhere, and
            // FixedDialog stops the user from resizing it.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            TableLayoutPanel table = new TableLayoutPanel()
            {
                AutoSize = true,
                ColumnCount = 1,
                Dock = DockStyle.Fill,
                Padding = new Padding(10)
            };

            // The built-in logo stays when the project names no logo file or when LoadProjectImage
            // returns null for it.
            Bitmap logo = Properties.Resources.Norlania_160x160;
            if (!string.IsNullOrEmpty(app_set.ProjectAboutLogoFile))
            {
                Bitmap pic = ControlUtils.LoadProjectImage(Path.Combine(app_set.StartPath, app_set.ProjectAboutLogoFile),
                    app_set.ProjectAboutLogoFileCrypted);
                if (pic != null)
                    logo = pic;
            }
            // Each side is capped at 320 pixels and Zoom keeps the aspect ratio inside the box, so
            // a 640x480 logo gets a 320x320 box with the image drawn at 320x240 in it.
            PictureBox logo_box = new PictureBox()
            {
                Image = logo,
                Size = new Size(Math.Min(logo.Width, 320), Math.Min(logo.Height, 320)),
                SizeMode = PictureBoxSizeMode.Zoom,
                Anchor = AnchorStyles.None
            };
            table.Controls.Add(logo_box);
            table.Controls.Add(new Label()
            {
                AutoSize = true,
                Anchor = AnchorStyles.None,
                Text = app_set.ProjectWinTitle + "\r\nVersion " + Application.ProductVersion,
                TextAlign = ContentAlignment.MiddleCenter
            });

            if (show_support)
            {
                table.Controls.Add(Link("Support: ", app_set.ProjectSupportWebsite,
                    app_set.ProjectSupportWebsite.Contains("://") ? app_set.ProjectSupportWebsite : "http://" + app_set.ProjectSupportWebsite));
                table.Controls.Add(Link("Mail: ", app_set.ProjectSupportEmail, "mailto:" + app_set.ProjectSupportEmail));
            }

            Button ok = new Button()
            {
                Text = "&Ok",
                DialogResult = DialogResult.OK,
                Anchor = AnchorStyles.None
            };
            table.Controls.Add(ok);
            // Ok is both the accept and the cancel button, so Enter and Esc both close the dialog
            // with DialogResult.OK.
            AcceptButton = ok;
            CancelButton = ok;
            Controls.Add(table);
        }

        /// <summary>
        /// A label whose text after the caption opens the target (a web page or a new mail).
        /// </summary>
        private static LinkLabel Link(string caption, string text, string target)
        {
            LinkLabel link = new LinkLabel()
            {
                AutoSize = true,
                Anchor = AnchorStyles.None,
                Text = caption + text,
                LinkArea = new LinkArea(caption.Length, text.Length)
            };
            link.LinkClicked += delegate (object sender, LinkLabelLinkClickedEventArgs e)
            {
                try
                {
                    // A target that cannot be started is only logged, so the dialog stays open and
                    // shows no message.
                    Process.Start(target);
                }
                catch (Exception ex)
                {
                    LOG.Error("Cannot open " + target, ex);
                }
            };
            return link;
        }
    }
}
