/*
 * Hosts an XNAViewer filling an 800 by 600 form and runs a new Game inside it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Xna.Framework;

namespace XNAViewer.Example
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var form = new Form { ClientSize = new Size(800, 600), Text = "XNAViewer" };
            var viewer = new XNAViewer { Dock = DockStyle.Fill };
            form.Controls.Add(viewer);
            // Shown fires after the form is first displayed, so the viewer is on screen before the
            // game starts.
            form.Shown += (sender, e) => viewer.RunGame(new Game());
            Application.Run(form);
        }
    }
}
