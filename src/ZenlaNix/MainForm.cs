/*
 * Shows a small fixed-size dialog, centred on the screen, whose Play and Quit buttons set the
 * static flag ConfigComm.Run or ConfigComm.Quit and then close the form, so the choice is left in
 * ConfigComm once the window is gone. Closing the window with its close box sets neither flag.
 */
using System;
using System.Windows.Forms;

namespace ZenlaNix
{
    /// <summary>
    /// The launcher window shown before the game: Play runs the game, Quit leaves.
    /// </summary>
    public class MainForm : Form
    {
        private Button m_butPlay;
        private Button m_butQuit;

        public MainForm()
        {
            Text = "My Ivy League Baby";
            ClientSize = new System.Drawing.Size(220, 60);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            m_butPlay = new Button { Name = "Play", Text = "Play", Left = 15, Top = 15, Width = 90 };
            m_butPlay.Click += new EventHandler(PlayClicked);

            m_butQuit = new Button { Name = "Quit", Text = "Quit", Left = 115, Top = 15, Width = 90 };
            m_butQuit.Click += new EventHandler(QuitClicked);

            Controls.Add(m_butPlay);
            Controls.Add(m_butQuit);
            // Enter presses Play; no CancelButton is set, so Escape does not press Quit.
            AcceptButton = m_butPlay;
        }

        private void PlayClicked(object sender, EventArgs e)
        {
            ConfigComm.Run = true;
            Close();
        }

        private void QuitClicked(object sender, EventArgs e)
        {
            ConfigComm.Quit = true;
            Close();
        }
    }
}
