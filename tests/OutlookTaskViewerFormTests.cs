/*
 * Drives the form through its real message loop and checks the tray, drag and settings behaviour
 * from outside. Each test passes an action to Run, which starts the form, performs the action once
 * the form is shown, then exits through the context menu while a timer dismisses any error box.
 * Reflection reaches the private tray icon and the protected mouse handlers, so no real input is
 * needed. xUnit builds a fresh instance per test, so the constructor clears the settings and log
 * files before each one.
 */
namespace OutlookViewer.Tests
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using Xunit;

    public class OutlookTaskViewerFormTests
    {
        /// <summary>
        /// Instance plus NonPublic finds both the private notifyIcon field and protected On*
        /// methods.
        /// </summary>
        private const BindingFlags NonPublic = BindingFlags.Instance | BindingFlags.NonPublic;

        public OutlookTaskViewerFormTests()
        {
            File.Delete(Global.CONFIG_PATH);
            File.Delete(Global.LOG_PATH);
        }

        /// <summary>
        /// Runs a new form as Program does, acts once it is shown and ends it with the 終了 menu
        /// item; a timer closes the error box. Tells whether the error box was shown.
        /// </summary>
        private static bool Run(Action<OutlookTaskViewerForm> act)
        {
            bool errorShown = false;
            OutlookTaskViewerForm form = new OutlookTaskViewerForm();
            // A Windows Forms timer ticks on this thread every 100 ms, including while a modal
            // error box runs its own loop.
            using (Timer closer = new Timer { Interval = 100 })
            {
                closer.Tick += (sender, e) =>
                {
                    foreach (Form open in Application.OpenForms)
                    {
                        // Return right after Close, since closing changes Application.OpenForms
                        // during the enumeration.
                        if (open.Text == Global.SOFTWARE_NAME && open.Visible)
                        {
                            errorShown = true;
                            open.Close();
                            return;
                        }
                    }
                };
                // Declared as null first so the lambda can refer to itself to unsubscribe.
                EventHandler shown = null;
                shown = (sender, e) =>
                {
                    // Mono raises Shown each time the form is shown again; act at the first.
                    form.Shown -= shown;
                    act(form);
                    // Item 1 exits and ends Application.Run, so every action in act finishes
                    // before the form closes.
                    form.ContextMenuStrip.Items[1].PerformClick();
                };
                form.Shown += shown;
                closer.Start();
                // Blocks until the form closes, so the flag and captured values are ready
                // afterwards.
                Application.Run(form);
            }
            // Each form adds its handler to the static event; drop it so later errors show once.
            Application.ThreadException -= form.Application_ThreadException;
            return errorShown;
        }

        private static NotifyIcon TrayIcon(OutlookTaskViewerForm form)
        {
            return (NotifyIcon)typeof(OutlookTaskViewerForm).GetField("notifyIcon", NonPublic).GetValue(form);
        }

        private static void Raise(object target, string method, MouseButtons button, int x, int y)
        {
            // One click and zero wheel delta; calling the handler directly skips real mouse input.
            target.GetType().GetMethod(method, NonPublic).Invoke(target, new object[] { new MouseEventArgs(button, 1, x, y, 0) });
        }

        [Fact]
        public void HideToTrayHidesTheWindowAndKeepsTheIcon()
        {
            bool visible = true, iconVisible = false;
            Run(form =>
            {
                form.ContextMenuStrip.Items[0].PerformClick();
                visible = form.Visible;
                iconVisible = TrayIcon(form).Visible;
            });
            Assert.False(visible);
            Assert.True(iconVisible);
        }

        [Fact]
        public void LeftClickOnTheTrayIconTogglesTheWindowAndOtherButtonsDoNothing()
        {
            bool[] visible = new bool[3];
            Run(form =>
            {
                NotifyIcon icon = TrayIcon(form);
                Raise(icon, "OnMouseClick", MouseButtons.Left, 0, 0);
                visible[0] = form.Visible;
                Raise(icon, "OnMouseClick", MouseButtons.Right, 0, 0);
                visible[1] = form.Visible;
                Raise(icon, "OnMouseClick", MouseButtons.Left, 0, 0);
                visible[2] = form.Visible;
            });
            // The form starts visible, so the first left click hides it, the right click changes
            // nothing and the second left click shows it again.
            Assert.Equal(new[] { false, false, true }, visible);
        }

        [Fact]
        public void DraggingWithTheLeftButtonMovesTheWindowByTheOffset()
        {
            Point start = Point.Empty, dragged = Point.Empty, released = Point.Empty;
            Run(form =>
            {
                start = form.Location;
                Raise(form, "OnMouseDown", MouseButtons.Left, 10, 5);
                // Pressed at (10, 5) and moved to (14, 2), so the window shifts by (+4, -3).
                Raise(form, "OnMouseMove", MouseButtons.Left, 14, 2);
                dragged = form.Location;
                // With no button held the move must leave the window where it is.
                Raise(form, "OnMouseMove", MouseButtons.None, 40, 40);
                released = form.Location;
            });
            Assert.Equal(new Point(start.X + 4, start.Y - 3), dragged);
            Assert.Equal(dragged, released);
        }

        [Fact]
        public void ExitSavesPositionAndSizeAndTheNextStartRestoresThem()
        {
            // Kept so its state can be checked after Run has returned.
            OutlookTaskViewerForm exited = null;
            Run(form =>
            {
                exited = form;
                form.DesktopLocation = new Point(120, 80);
                form.Size = new Size(300, 350);
            });
            Assert.False(TrayIcon(exited).Visible);
            Assert.True(exited.IsDisposed);

            Point location = Point.Empty;
            Size size = Size.Empty;
            // The second run must load the saved values without showing the error box.
            Assert.False(Run(form =>
            {
                location = form.DesktopLocation;
                size = form.Size;
            }));
            Assert.Equal(new Point(120, 80), location);
            Assert.Equal(new Size(300, 350), size);
        }

        [Fact]
        public void AnUnreadableSettingsFileIsLoggedShownAndReplacedAtExit()
        {
            // Malformed XML makes loading fail when the form starts.
            File.WriteAllText(Global.CONFIG_PATH, "<not-xml");
            Assert.True(Run(form => form.DesktopLocation = new Point(60, 40)));

            string log = File.ReadAllText(Global.LOG_PATH, Encoding.GetEncoding("Shift_JIS"));
            Assert.StartsWith(Global.LOG_HEADER, log);
            // Text of the XmlSerializer exception message, which shows the parse error itself was
            // written to the log.
            Assert.Contains("There is an error in XML document", log);
            using (FileStream fs = new FileStream(Global.CONFIG_PATH, FileMode.Open))
            {
                // A readable file at exit shows the bad one was overwritten with the current
                // position.
                ApplicationSettings saved = (ApplicationSettings)new XmlSerializer(typeof(ApplicationSettings)).Deserialize(fs);
                Assert.Equal(60, saved.PositionX);
            }
        }
    }
}
