using System;
using System.Drawing;
using System.Media;
using System.Windows.Forms;
using FenleVio.CoreDataTypes;
using FenleVio.Forms;

namespace FenleVio.Forms
{
    /// <summary>
    /// A tool window opened from the main info bar's Show / Hide menu. Setting HideMe shows or
    /// hides it, and closing the window only sets HideMe, so the window keeps its state.
    /// </summary>
    public class ManagerForm : Form
    {
        public readonly BOOL HideMe = new BOOL(true);

        public ManagerForm(string caption)
        {
            Text = caption;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(320, 200);
            HideMe.OnChanged.EventHandlers += OnHideMeChanged;
        }

        private void OnHideMeChanged()
        {
            if (HideMe.Value)
                Hide();
            else
            {
                Show();
                Activate();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                HideMe.Value = true;
            }
            base.OnFormClosing(e);
        }
    }

    /// <summary>
    /// A small modal window with a text and one button per answer; the first answer is the
    /// default, the last one answers Escape.
    /// </summary>
    public class MessageForm : Form
    {
        public MessageForm(string caption, string message, params DialogResult[] answers)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(380, 160);

            var text = new Label { Text = message, Dock = DockStyle.Fill, Padding = new Padding(10), TextAlign = ContentAlignment.MiddleLeft };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            // Right to left: the last answer is added first and sits at the right.
            for (int i = answers.Length - 1; i >= 0; i--)
            {
                var button = new Button { Text = TranslationManager.Translate("Misc Controls", answers[i].ToString()), DialogResult = answers[i] };
                buttons.Controls.Add(button);
                if (i == 0)
                    AcceptButton = button;
                if (i == answers.Length - 1)
                    CancelButton = button;
            }
            // With docking the control added last is placed first, so the fill goes in first.
            Controls.Add(text);
            Controls.Add(buttons);
        }
    }

    public class ErrorMessageBox : MessageForm
    {
        public ErrorMessageBox(string message)
            : base(TranslationManager.Translate("API Errors / Status", "Error"), message, DialogResult.OK) { }
    }

    /// <summary>
    /// A question with a title and three lines of text, answered Yes or No.
    /// </summary>
    public class YesNoMessageBox : MessageForm
    {
        public YesNoMessageBox(string title, string line1, string line2, string line3)
            : base(title, line1 + Environment.NewLine + Environment.NewLine + line2 + Environment.NewLine + line3, DialogResult.Yes, DialogResult.No) { }
    }
}

namespace FenleVio.Forms.Shortcuts
{
    public class ShortCutForm : ManagerForm
    {
        public ShortCutForm()
            : base(TranslationManager.Translate("ShortCuts", "Shortcut Key Manager")) { }
    }
}

namespace FenleVio.Sounds
{
    public class SoundManagerForm : ManagerForm
    {
        public SoundManagerForm()
            : base(TranslationManager.Translate("Main Info Bar Menu", "Audio Alerts Manager")) { }
    }

    /// <summary>
    /// The program's alert sounds: the system sounds, played without ever throwing (a machine
    /// without sound plays nothing).
    /// </summary>
    public static class SoundManager
    {
        public static readonly Sound ErrorMessageSound = new Sound(SystemSounds.Exclamation);

        public class Sound
        {
            private readonly SystemSound sound;

            public Sound(SystemSound sound)
            {
                this.sound = sound;
            }

            public void Play()
            {
                try
                {
                    sound.Play();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}

namespace FenleVio.Controls
{
    public class APISettingsForm : ManagerForm
    {
        public APISettingsForm()
            : base(TranslationManager.Translate("Main Info Bar Menu", "API Settings Manager")) { }
    }

    public class ColourSchemeManagerForm : ManagerForm
    {
        public ColourSchemeManagerForm()
            : base(TranslationManager.Translate("Main Info Bar Menu", "Colour Scheme Manager")) { }
    }
}
