using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using System.Drawing;

namespace XNAViewer
{
    public class XNAViewer : UserControl
    {
        XNAViewerComponent component;

        public XNAViewer()
        {
            InitializeComponent();

            Control.CheckForIllegalCrossThreadCalls = false;

            this.HandleCreated += XNAViewer_HandleCreated;
            this.HandleDestroyed += XNAViewer_HandleDestroyed;
        }

        /// <summary>
        /// Losing the handle stops the game, since Draw presents to that handle; while the handle is
        /// only recreated, the game pauses until HandleCreated resumes it.
        /// </summary>
        void XNAViewer_HandleDestroyed(object sender, EventArgs e) 
        {
            // Waits for a Draw in progress on the game thread, which presents to this handle.
            lock (this)
            {
                if (component != null && RecreatingHandle)
                {
                    PauseGame();
                }
                else if (component != null)
                {
                    StopGame(false);
                }
            }
        }

        void XNAViewer_HandleCreated(object sender, EventArgs e) 
        {
            if (component != null)
            {
                ResumeGame();
            }
        }

        public void RunGame(Game game)
        {
            // Only one game may run at a time; call StopGame first.
            if (component != null)
            {
                throw new Exception("Stop Game Before Running A New Game");
            }

            component = new XNAViewerComponent(game, this);
            game.Components.Add(component);

            // Run blocks until the game exits, so it runs on its own thread to keep the UI thread
            // free.
            new Thread(StartGameLoop) { IsBackground = true }.Start(game);

            lblInfo.Visible = false;
        }

        public void PauseGame() 
        {
            component.PauseGame();
        }

        public void ResumeGame()
        {
            component.ResumeGame();
        }

        public void StopGame()
        {
            StopGame(false);
        }

        void StopGame(bool disposing)
        {
            // Exits while paused, then resumes so that an Update blocked by the pause returns and the
            // game thread sees Exit and ends.
            component.PauseGame();
            component.Game.Exit();
            component.ResumeGame();

            component.Dispose();
            component = null;

            // During disposal the label is not touched, because the control is being torn down.
            if (!disposing) lblInfo.Visible = true;
        }

        static void StartGameLoop(object game)
        {
            ((Game) game).Run();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                StopGame(disposing);
                components.Dispose();
            }

            base.Dispose(disposing);

        }

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // lblInfo
            // 
            this.lblInfo = new System.Windows.Forms.Label();
            this.lblInfo.AutoSize = true;
            this.lblInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblInfo.Location = new System.Drawing.Point(3, 0);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(119, 24);
            this.lblInfo.TabIndex = 0;
            this.lblInfo.Text = "XNAViewer";
            // 
            // XNAViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.CornflowerBlue;
            this.Controls.Add(this.lblInfo);
            this.Name = "XNAViewer";
            this.Size = new System.Drawing.Size(800, 600);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblInfo;

    }

    public class XNAViewerComponent : DrawableGameComponent
    {
        Control Control;
        Form FormWindow;

        /// <summary>
        /// Starts signalled, so the game runs immediately after RunGame.
        /// </summary>
        private ManualResetEvent Unpaused = new ManualResetEvent(true);

        public XNAViewerComponent(Game game, Control control)
            : base(game)
        {
            Control = control;

            // The game's own window is wrapped as a Form and made non-top-level so it does not
            // appear as a separate window.
            FormWindow = (Form)Form.FromHandle(game.Window.Handle);
            FormWindow.TopLevel = false;
        }

        public void PauseGame()
        {
            Unpaused.Reset();
        }

        public void ResumeGame()
        {
            Unpaused.Set();
        }

        public override void Update(GameTime gameTime)
        {
            // Blocks the game thread while paused; with the event reset, Update never returns
            // until ResumeGame sets it again.
            Unpaused.WaitOne();

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // HandleDestroyed takes this lock before the UI thread lets the handle go, and a handle that
            // does not exist is not presented to, so the game thread never creates one.
            lock (Control)
            {
                if (!Control.Disposing && Control.IsHandleCreated)
                {
                    // Each frame is presented into this control's window handle, so the game renders
                    // inside the host rather than in its own window.
                    Game.GraphicsDevice.Present(Control.Handle);
                }
            }

            base.Draw(gameTime);
        }
    }
}
