using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FenleVio.Controls;
using FenleVio.Options;

namespace FenleVio.Forms.Floating_Controls
{
    /// <summary>
    /// A tool window that keeps its place in its options: it is shown and hidden through
    /// DisplayOptions.HideMe, and a user's close only hides it (unless canClose is false).
    /// </summary>
    public class FloatingForm : Form
    {
        /// <summary>
        /// The persisted state of a floating form or panel.
        /// </summary>
        public class FloatingControlOptions : ObjectOptions<FloatingControlOptions>
        {
            public BOOL Docked = new BOOL(false);
            public BOOL RolledUp = new BOOL(false);
            public BOOL HideMe = new BOOL(false);
            public Point FloatingLocation = new Point(100, 100);
            public ToolBarOptions ToolBarOptions = new ToolBarOptions();

            protected override FloatingControlOptions NewObjectOptions()
            {
                return new FloatingControlOptions();
            }

            protected override void SetObject(object obj)
            {
                var o = (FloatingControlOptions)obj;
                Docked.Value = o.Docked.Value;
                RolledUp.Value = o.RolledUp.Value;
                HideMe.Value = o.HideMe.Value;
                FloatingLocation = o.FloatingLocation;
                ToolBarOptions.Buttons = o.ToolBarOptions.Buttons;
            }

            public void SaveCustomProfile()
            {
                Save();
            }

            public void LoadCustomProfile()
            {
                Reload();
            }
        }

        public readonly FloatingControlOptions DisplayOptions;
        public readonly SubControlHeader Header = new SubControlHeader(null);
        public readonly FenleVioToolBar Toolbar = new FenleVioToolBar();
        /// <summary>
        /// False: the user cannot close (hide) the window.
        /// </summary>
        public bool canClose = true;

        /// <summary>
        /// False where the owner decides when the form shows, as for a floating panel.
        /// </summary>
        protected virtual bool FollowsHideMe { get { return true; } }

        public FloatingForm(FloatingControlOptions options)
        {
            DisplayOptions = options;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Location = options.FloatingLocation;
            Header.Visible = false;
            Controls.Add(Header);
            options.HideMe.OnChanged.EventHandlers += FollowHideMe;
            // A form left showing at the last exit shows again once the application is idle.
            if (FollowsHideMe && !options.HideMe.Value)
            {
                EventHandler once = null;
                once = (s, e) => { Application.Idle -= once; FollowHideMe(); };
                Application.Idle += once;
            }
        }

        private void FollowHideMe()
        {
            if (!FollowsHideMe || IsDisposed)
                return;
            if (DisplayOptions.HideMe.Value)
                Hide();
            else
            {
                Show();
                BringToFront();
            }
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            if (Visible && WindowState == FormWindowState.Normal)
                DisplayOptions.FloatingLocation = Location;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                if (canClose)
                {
                    DisplayOptions.HideMe.Value = true;
                    Hide();
                }
            }
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                DisplayOptions.HideMe.OnChanged.EventHandlers -= FollowHideMe;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The window of a floating main-info-bar panel: header, toolbar, then the panel, which is
    /// moved in when the window is shown. The panel decides when it shows.
    /// </summary>
    public class FloatingInfoControlForm : FloatingForm
    {
        private readonly MainInfoPanel.InfoControl control;
        public readonly ToolbarHolder ToolbarHolder;

        protected override bool FollowsHideMe { get { return false; } }

        public string SubText
        {
            get { return Header.SubText; }
            set { Header.SubText = value; }
        }

        public FloatingInfoControlForm(MainInfoPanel.InfoControl ctrl, MainInfoPanel.InfoControl.InfoControlDisplayOptions options)
            : base(options)
        {
            control = ctrl;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            ToolbarHolder = new ToolbarHolder(options.ToolBarOptions) { Dock = DockStyle.Top };
            Controls.Add(ToolbarHolder);
            Header.Visible = true;
            // The back of the z-order docks first, so the header goes on top.
            Header.SendToBack();
            ToolbarHolder.SizeChanged += (s, e) => DoLayout();
            control.SizeChanged += (s, e) => { if (control.Parent == this) DoLayout(); };
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Visible && control.Parent != this)
            {
                control.Parent?.Controls.Remove(control);
                Controls.Add(control);
                control.Dock = DockStyle.Top;
                // Front of the z-order docks last, so the panel sits under the toolbar.
                control.BringToFront();
            }
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Sizes the window to its header, toolbar and (unless rolled up) the panel.
        /// </summary>
        public void DoLayout()
        {
            int height = Header.Height + ToolbarHolder.Height;
            if (control.Parent == this && !control.RolledUp)
                height += control.Height;
            ClientSize = new Size(Math.Max(control.Width, 100), height);
        }
    }
}
