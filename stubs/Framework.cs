// Stand-in for the XNA Framework 3.1, a Direct3D game engine that cannot run here: only the
// members XNAViewer calls. Game runs a plain loop of Update and Draw; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework
{
    public class Game
    {
        volatile bool exiting;

        public List<DrawableGameComponent> Components { get; } = new List<DrawableGameComponent>();

        public GameWindow Window { get; } = new GameWindow();

        public Graphics.GraphicsDevice GraphicsDevice { get; } = new Graphics.GraphicsDevice();

        public void Run()
        {
            while (!exiting)
            {
                Update(new GameTime());
                Draw(new GameTime());
                Thread.Sleep(1000 / 60);
            }
        }

        public void Exit()
        {
            exiting = true;
        }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (var component in CurrentComponents()) component.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (var component in CurrentComponents()) component.Draw(gameTime);
        }

        // Components may be removed on another thread while the loop runs.
        DrawableGameComponent[] CurrentComponents()
        {
            lock (Components) return Components.ToArray();
        }
    }

    public class GameWindow
    {
        // The game's own window is a Form, as on Windows.
        readonly Form form = new Form();

        public IntPtr Handle
        {
            get { return form.Handle; }
        }
    }

    public class GameTime
    {
    }

    public class DrawableGameComponent : IDisposable
    {
        public DrawableGameComponent(Game game)
        {
            Game = game;
        }

        public Game Game { get; }

        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        public void Dispose()
        {
            lock (Game.Components) Game.Components.Remove(this);
        }
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    public class GraphicsDevice
    {
        // There is no Direct3D device here, so presenting shows nothing.
        public void Present(IntPtr overrideWindowHandle)
        {
        }
    }
}
