/*
 * Exercises XNAViewer's RunGame, PauseGame, ResumeGame and StopGame against a shown form, with a
 * fresh form, viewer and game for each test. CountingGame records how many updates ran, on which
 * thread, and any exception raised while drawing. BlockingComponent parks the game thread inside
 * Draw so a test can act mid-frame. Waits poll for up to ten seconds, so a broken viewer fails a
 * test rather than hanging it.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Xunit;

namespace XNAViewer.Tests
{
    public class XNAViewerTests : IDisposable
    {
        /// <summary>
        /// Fields are volatile because the game thread writes them while the test thread reads
        /// them.
        /// </summary>
        class CountingGame : Game
        {
            public volatile int Updates;
            public volatile Thread UpdateThread;
            public volatile Exception DrawError;

            protected override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
                UpdateThread = Thread.CurrentThread;
                Updates++;
            }

            protected override void Draw(GameTime gameTime)
            {
                // Catching here keeps the loop alive and lets a test assert that no Draw failed.
                try
                {
                    base.Draw(gameTime);
                }
                catch (Exception error)
                {
                    DrawError = error;
                }
            }
        }

        // Holds the frame in Draw, ahead of the viewer's component, until released.
        class BlockingComponent : DrawableGameComponent
        {
            public readonly ManualResetEventSlim Drawing = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim();

            public BlockingComponent(Game game)
                : base(game)
            {
            }

            /// <summary>
            /// Parks the game thread mid-frame: Drawing tells the test the thread has arrived, and
            /// Release lets it go on.
            /// </summary>
            public override void Draw(GameTime gameTime)
            {
                Drawing.Set();
                Release.Wait();
            }
        }

        readonly Form form = new Form();
        readonly XNAViewer viewer = new XNAViewer();
        readonly CountingGame game = new CountingGame();

        public XNAViewerTests()
        {
            form.Controls.Add(viewer);
            // Showing the form creates the controls' handles before any test runs a game.
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        static bool Eventually(Func<bool> condition)
        {
            // SpinUntil returns false after 10000 ms, turning a hang into a failed assertion.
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
            // The game's window form is embedded rather than top-level, and the viewer's first
            // child stays hidden while the game runs.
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
            // The first sleep lets a frame already under way finish before the count is sampled.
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
        public void DisposingTheHostFormWhileAFrameIsDrawnStopsTheGame()
        {
            var blocking = new BlockingComponent(game);
            game.Components.Add(blocking);
            viewer.RunGame(game);
            Assert.True(blocking.Drawing.Wait(10000));

            form.Dispose();
            // The frame resumes only after the form is gone.
            blocking.Release.Set();

            Assert.True(game.UpdateThread.Join(10000));
            // Only the blocking component remains, so the viewer's own component was removed, and
            // no Draw threw.
            Assert.Same(blocking, Assert.Single(game.Components));
            Assert.Null(game.DrawError);
        }

        [Fact]
        public void StoppedPausedGameDoesNotKeepTheProcessAlive()
        {
            RunUntilUpdated(game);

            viewer.PauseGame();
            Thread.Sleep(200);
            viewer.StopGame();

            // A background thread cannot keep the process alive, even if the join timed out.
            Assert.True(game.UpdateThread.IsBackground);
            Assert.True(game.UpdateThread.Join(10000));
        }
    }
}
