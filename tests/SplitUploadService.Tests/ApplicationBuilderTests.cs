/*
 * Tests single-instance start-up. Start builds an application with RecordingHandler registered,
 * turns on the LAN check, sets a Window and runs it. The Window's Launched flag then shows whether
 * the start got through. The tests start twice on one port, add a .debug file, or raise an
 * exception through the emitter, and check the boxes shown or the exception the handler received.
 * xUnit makes a new class instance for each test, so Dispose runs after every test.
 */
using System;
using System.IO;
using EvmeTor.Simple.Builder;
using EvmeTor.Simple.Builder.Exceptions;
using Xunit;

namespace SplitUploadService.Tests
{
    public class ApplicationBuilderTests : IDisposable
    {
        /// <summary>Each test's first instance stops listening, as the program does on exit.</summary>
        public void Dispose() => EvmeTor.Security.SecurityLaunch.Instance.Dispose();

        /// <summary>
        /// OnLaunchApp only sets Launched, so a refused start leaves the flag false and shows
        /// nothing else.
        /// </summary>
        class Window : SimpleWindow
        {
            public bool Launched;
            public Window(int port) : base(port) { }
            public override void OnLaunchApp() => Launched = true;
        }

        public class RecordingHandler : IExceptionHandler
        {
            /// <summary>
            /// The handler is registered by type, so the test never holds an instance; this static
            /// field is where the result is read, and it keeps only the latest exception.
            /// </summary>
            public static Exception Last;
            public void HandleException(Exception exception) => Last = exception;
        }

        /// <summary>
        /// Services are set before Build, and UseSingleOnLAN and UseMainWindow come before Run,
        /// where the window is either launched or refused.
        /// </summary>
        static Window Start(int port)
        {
            var builder = MQApplication.CreateBuilder();
            builder.Services.AddExceptionHandler<RecordingHandler>();
            var app = builder.Build();
            var window = new Window(port);
            app.UseSingleOnLAN();
            app.UseMainWindow(window);
            app.Run();
            return window;
        }

        [Fact]
        public void SecondInstanceOnThePortIsRefusedWithTheWarning()
        {
            using (new TempWorkDir())
            using (var boxes = new ModalBoxes())
            {
                var first = Start(19121);
                // Same port as the first call, so exactly one warning is expected and the second
                // window stays unlaunched.
                var second = Start(19121);

                Assert.True(first.Launched);
                Assert.False(second.Launched);
                Assert.Equal(new[] { "Warning: A unique identifier is in use." }, boxes.Shown);
            }
        }

        [Fact]
        public void SecondInstanceIsKnownByANameWithAnEqualsSign()
        {
            // Drives SecurityLaunch directly with a product name holding '='; the first Run must
            // succeed and a second Run on the same launch must throw MultiOpenException.
            var launch = EvmeTor.Security.SecurityLaunch.Instance.SetProductName("Shop=101").SetShutdown(true).Listen(19124).AppLaunch(null);
            launch.Run();
            Assert.Throws<EvmeTor.Simple.Exceptions.MultiOpenException>(() => launch.Run());
        }

        [Fact]
        public void DebugFileTurnsTheLanCheckOff()
        {
            using (var dir = new TempWorkDir())
            using (var boxes = new ModalBoxes())
            {
                Assert.True(Start(19122).Launched);
                // An empty .debug file is enough; the next start on the same port launches and no
                // box is shown.
                File.WriteAllText(Path.Combine(dir.Path, ".debug"), "");
                Assert.True(Start(19122).Launched);
                Assert.Empty(boxes.Shown);
            }
        }

        [Fact]
        public void MainWindowBindsTheRegisteredExceptionHandler()
        {
            using (new TempWorkDir())
            using (new ModalBoxes())
            {
                Start(19123);
                var error = new InvalidOperationException("boom");
                // The exception is raised through the emitter singleton, and the handler
                // registered in Start must receive that same object.
                MQExceptionEmitter.GetInstance().OnProcess(error);
                Assert.Same(error, RecordingHandler.Last);
            }
        }
    }
}
