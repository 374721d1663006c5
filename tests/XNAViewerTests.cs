using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Xunit;

namespace XNAViewer.Tests
{
    public class XNAViewerTests : IDisposable
    {
        class CountingGame : Game
        {
            public volatile int Updates;
            public volatile Thread UpdateThread;

            protected override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
                UpdateThread = Thread.CurrentThread;
                Updates++;
            }
        }

        readonly Form form = new Form();
        readonly XNAViewer viewer = new XNAViewer();
        readonly CountingGame game = new CountingGame();

        public XNAViewerTests()
        {
            form.Controls.Add(viewer);
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        static bool Eventually(Func<bool> condition)
        {
            return SpinWait.SpinUntil(condition, 10000);
        }

        void RunUntilUpdated(CountingGame game)
        {
            viewer.RunGame(game);
            Assert.True(Eventually(() => game.Updates > 2));
        }

        [Fact]
        public void RunGameUpdatesOnItsOwnThreadInsideTheViewer()
        {
            RunUntilUpdated(game);

            Assert.NotEqual(Thread.CurrentThread, game.UpdateThread);
            Assert.False(((Form)Control.FromHandle(game.Window.Handle)).TopLevel);
            Assert.False(viewer.Controls[0].Visible);
        }

        [Fact]
        public void OnlyOneGameRunsUntilItIsStopped()
        {
            viewer.RunGame(game);

            var error = Assert.Throws<Exception>(() => viewer.RunGame(new Game()));
            Assert.Equal("Stop Game Before Running A New Game", error.Message);

            viewer.StopGame();
            RunUntilUpdated(new CountingGame());
        }

        [Fact]
        public void PauseGameStopsUpdatesAndResumeGameGoesOn()
        {
            RunUntilUpdated(game);

            viewer.PauseGame();
            Thread.Sleep(200);
            int updates = game.Updates;
            Thread.Sleep(300);
            Assert.Equal(updates, game.Updates);

            viewer.ResumeGame();
            Assert.True(Eventually(() => game.Updates > updates));
        }

        [Fact]
        public void StopGameEndsTheLoopAndShowsTheLabel()
        {
            RunUntilUpdated(game);

            viewer.StopGame();

            Assert.True(game.UpdateThread.Join(10000));
            Assert.True(viewer.Controls[0].Visible);
        }

        [Fact]
        public void DisposingTheHostFormStopsTheGame()
        {
            RunUntilUpdated(game);

            form.Dispose();

            Assert.True(game.UpdateThread.Join(10000));
            Assert.Empty(game.Components);
        }

        [Fact]
        public void StoppedPausedGameDoesNotKeepTheProcessAlive()
        {
            RunUntilUpdated(game);

            viewer.PauseGame();
            Thread.Sleep(200);
            viewer.StopGame();

            Assert.True(game.UpdateThread.IsBackground);
        }
    }
}
