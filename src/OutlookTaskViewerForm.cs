/*
 * Hosts the HTML page from Global in a browser control inside a small window that lives in the
 * notification area. The window has no taskbar button; a left click on the tray icon hides or
 * shows it, and the context menu hides it or exits. Position and size are read from the XML
 * settings file on load, when that file exists, and written back whenever the form closes.
 * Exceptions left unhandled on the UI thread reach a handler that logs them and shows a message
 * box. Dragging the strip above the browser moves the window.
 */
namespace OutlookViewer
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Text;
    using System.Xml.Serialization;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;

    public class OutlookTaskViewerForm : Form
    {
        private IContainer components;
        private WebBrowser wbOultookTask;
        private NotifyIcon notifyIcon;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem tmiExit;
        private ToolStripMenuItem tmiMinimum;
        /// <summary>
        /// This is where the last left-button press on the form's own surface happened, in client
        /// coordinates. The drag code measures movement from this point.
        /// </summary>
        private Point mousePoint;

        protected override void Dispose(bool disposing)
        {
            // The container owns the tray icon and the context menu, which were created with it,
            // so disposing it also disposes them.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(OutlookTaskViewerForm));
            this.wbOultookTask = new WebBrowser();
            this.notifyIcon = new NotifyIcon(this.components);
            this.contextMenuStrip = new ContextMenuStrip(this.components);
            this.tmiExit = new ToolStripMenuItem();
            this.tmiMinimum = new ToolStripMenuItem();
            this.contextMenuStrip.SuspendLayout();
            base.SuspendLayout();
            this.wbOultookTask.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.wbOultookTask.Location = new Point(0, 10);
            this.wbOultookTask.MinimumSize = new Size(20, 20);
            this.wbOultookTask.Name = "wbOultookTask";
            this.wbOultookTask.ScrollBarsEnabled = false;
            this.wbOultookTask.Size = new Size(392, 432);
            this.wbOultookTask.TabIndex = 0;
            this.notifyIcon.ContextMenuStrip = this.contextMenuStrip;
            this.notifyIcon.Icon = (Icon)resources.GetObject("notifyIcon.Icon");
            this.notifyIcon.Text = "OutlookMemoViewr";
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseClick += new MouseEventHandler(this.notifyIcon_MouseClick);
            this.contextMenuStrip.Items.AddRange(new ToolStripItem[] { this.tmiMinimum, this.tmiExit });
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new Size(156, 70);
            this.tmiExit.Name = "tmiExit";
            this.tmiExit.Size = new Size(155, 22);
            this.tmiExit.Text = "終了";
            this.tmiExit.Click += new EventHandler(this.tmiExit_Click);
            this.tmiMinimum.Name = "tmiMinimum";
            this.tmiMinimum.Size = new Size(155, 22);
            this.tmiMinimum.Text = "タスクトレイへ格納";
            this.tmiMinimum.Click += new EventHandler(this.tmiMinimum_Click);
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(392, 442);
            base.ContextMenuStrip = this.contextMenuStrip;
            base.ControlBox = false;
            base.Controls.Add(this.wbOultookTask);
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.Name = "OutlookTaskViewerForm";
            base.ShowInTaskbar = false;
            base.FormClosing += new FormClosingEventHandler(this.OutlookTaskViewerForm_FormClosing);
            base.MouseMove += new MouseEventHandler(this.OutlookTaskViewerForm_MouseMove);
            base.MouseDown += new MouseEventHandler(this.OutlookTaskViewerForm_MouseDown);
            base.Load += new EventHandler(this.OutlookTaskViewerForm_Load);
            this.contextMenuStrip.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        public OutlookTaskViewerForm()
        {
            this.InitializeComponent();
            // Exceptions left unhandled on the UI thread go to Application_ThreadException for
            // logging and a message, and the program keeps running.
            Application.ThreadException += new ThreadExceptionEventHandler(this.Application_ThreadException);
        }

        private void OutlookTaskViewerForm_Load(object sender, EventArgs e)
        {
            this.wbOultookTask.DocumentText = Global.OUTLOOK_HTML;
            // On the first run there is no settings file, so the designer size and the default
            // position stay.
            if (File.Exists(Global.CONFIG_PATH))
            {
                this.LoadSettings();
            }
        }

        private void OutlookTaskViewerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // This runs on every close, including Exit from the menu, so the next start restores
            // the last position and size.
            this.SaveSettings();
        }

        private void tmiExit_Click(object sender, EventArgs e)
        {
            // The tray icon is hidden before closing so that it does not stay in the notification
            // area.
            this.notifyIcon.Visible = false;
            this.Close();
        }

        private void tmiMinimum_Click(object sender, EventArgs e)
        {
            // The form has no taskbar button, so a left click on the tray icon is then the only
            // way back.
            base.Visible = false;
        }

        private void notifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (base.Visible)
                {
                    base.Visible = false;
                }
                else
                {
                    base.Visible = true;
                    base.Activate();
                }
            }
        }

        public void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            this.WriteLog(e.Exception);
            this.ShowErrorMessage();
        }

        private void WriteLog(Exception e)
        {
            try
            {
                Encoding enc = Encoding.GetEncoding("Shift_JIS");

                StringBuilder sb = new StringBuilder();
                sb.Append(Global.LOG_HEADER);
                sb.Append(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));

                // Appends the text of each exception in the inner-exception chain on its own line.
                // The first one follows the timestamp on the same line.
                for (; e != null; e = e.InnerException)
                {
                    sb.AppendLine(e.ToString());
                }
                // WriteAllText replaces the file, so only the latest error is kept. Any failure
                // here is swallowed, so logging never throws out of the handler.
                File.WriteAllText(Global.LOG_PATH, sb.ToString(), enc);
            }
            catch (Exception)
            {
            }
        }

        private void ShowErrorMessage()
        {
            MessageBox.Show(Global.ERROR_MESSAGE, Global.SOFTWARE_NAME, 
                MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        private void OutlookTaskViewerForm_MouseDown(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                this.mousePoint = new Point(e.X, e.Y);
            }
        }

        private void OutlookTaskViewerForm_MouseMove(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // The form moves by how far the cursor has travelled from the grab point. For
                // example, grabbed at (10,5) and now at (15,8), it shifts 5 right and 3 down,
                // which puts the grab point back under the cursor.
                this.Left += e.X - this.mousePoint.X;
                this.Top  += e.Y - this.mousePoint.Y;
            }
        }

        private void LoadSettings()
        {
            ApplicationSettings appSettings = new ApplicationSettings();
            //XMLファイル
            XmlSerializer serializer = new XmlSerializer(typeof(ApplicationSettings));

            using (FileStream fs = new FileStream(Global.CONFIG_PATH, FileMode.Open))
            {
                // The deserialized object replaces the empty one created above. A malformed file
                // makes Deserialize throw.
                appSettings = (ApplicationSettings)serializer.Deserialize(fs);
            }

            DesktopLocation = new Point(appSettings.PositionX, appSettings.PositionY);
            // The outer size is restored, which matches what SaveSettings stores.
            Size = new Size(appSettings.Width, appSettings.Height);
        }

        private void SaveSettings()
        {
            ApplicationSettings appSettings = new ApplicationSettings();

            appSettings.PositionX = DesktopLocation.X;
            appSettings.PositionY = DesktopLocation.Y;
            appSettings.Width = Size.Width;
            appSettings.Height = Size.Height;

            //XMLファイル
            XmlSerializer serializer = new XmlSerializer(typeof(ApplicationSettings));

            // FileMode.Create overwrites any earlier settings file.
            FileStream fs = new FileStream(Global.CONFIG_PATH, FileMode.Create);

            serializer.Serialize(fs, appSettings);

            fs.Close();
        }
    }
}
