/*
 * Runs volume.exe as a separate process against a temporary endpoints file, then checks the file's
 * lines and the timing. From the assertions, the first argument 1 toggles mute and the second is a
 * step of sixteenths. A second run while a window is open hands its step to that window and exits.
 * A level set on the default endpoint is copied to the other endpoint, and the window stays up
 * three seconds after the last change.
 */
using Xunit;

// volume.exe finds its window by its title on the whole display, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace volume.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;

    /// <summary>
    /// Starts volume.exe under Mono as a user would, with the endpoints in a file of the test's
    /// own, and reads that file after the window has closed itself.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// With a null class name this matches any top-level window by title alone, and returns
        /// zero while none exists.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        private static Process Start(string file, string args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "volume.exe");
            // The path is quoted so that a folder with spaces stays one argument, and
            // UseShellExecute must be false for EnvironmentVariables to reach the child.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
            start.UseShellExecute = false;
            start.EnvironmentVariables["COREAUDIO_ENDPOINTS"] = file;
            return Process.Start(start);
        }

        /// <summary>
        /// Starts volume.exe and waits until its window is up.
        /// </summary>
        private static Process StartWindow(string file, string args)
        {
            Process run = Start(file, args);
            Stopwatch wait = Stopwatch.StartNew();
            // Polls every 50 ms, for up to 10 s, until the window with this title shows up.
            while (FindWindow(null, "_hVolume_UI_for_Tag_") == IntPtr.Zero)
            {
                Assert.True(wait.ElapsedMilliseconds < 10000, "the window did not open");
                Thread.Sleep(50);
            }
            return run;
        }

        private static int WaitForExit(Process run)
        {
            using (run)
            {
                // Fails after 20 s, and the using disposes the process once its exit code has been
                // read.
                Assert.True(run.WaitForExit(20000), "volume.exe did not exit");
                return run.ExitCode;
            }
        }

        private static string Endpoints(string defaultEndpoint)
        {
            string file = Path.Combine(Path.GetTempPath(), "volume.Tests.endpoints.txt");
            // Every call rewrites the same temp path, so each run starts from the given default
            // line followed by Headphones at 0.5.
            File.WriteAllText(file, defaultEndpoint + "\nHeadphones 0.5 False\n");
            return file;
        }

        /// <summary>
        /// Runs volume.exe to its end and returns the default endpoint's line.
        /// </summary>
        private static string Run(string defaultEndpoint, string args)
        {
            string file = Endpoints(defaultEndpoint);
            WaitForExit(Start(file, args));
            return File.ReadAllLines(file)[0];
        }

        [Fact]
        public void StepMovesTheDefaultEndpointBySixteenthsWithinZeroToOne()
        {
            Stopwatch shown = Stopwatch.StartNew();
            // 0.5 + 0.0625 = 0.5625, and this run must also keep its window up for at least 3 s.
            Assert.Equal("Speakers 0.5625 False", Run("Speakers 0.5 False", "0 1"));
            Assert.True(shown.ElapsedMilliseconds >= 3000, "the window closed before 3 s");
            Assert.Equal("Speakers 0.4375 False", Run("Speakers 0.5 False", "0 -1"));
            // 0.96875 + 0.0625 = 1.03125 is clamped to 1, and 0.03125 - 0.0625 is clamped to 0;
            // the round-trip format writes 1 without decimals.
            Assert.Equal("Speakers 1 False", Run("Speakers 0.96875 False", "0 1"));
            Assert.Equal("Speakers 0 False", Run("Speakers 0.03125 False", "0 -1"));
        }

        [Fact]
        public void MuteTogglesAndANonzeroStepUnmutes()
        {
            Assert.Equal("Speakers 0.5 True", Run("Speakers 0.5 False", "1 0"));
            Assert.Equal("Speakers 0.5 False", Run("Speakers 0.5 True", "1 0"));
            // With a step of 1, the level moves and the endpoint also ends up unmuted.
            Assert.Equal("Speakers 0.5625 False", Run("Speakers 0.5 True", "1 1"));
        }

        [Fact]
        public void NoArgumentsExitsAtOnceAndChangesNothing()
        {
            string file = Endpoints("Speakers 0.5 False");
            string before = File.ReadAllText(file);
            Stopwatch run = Stopwatch.StartNew();
            Assert.Equal(0, WaitForExit(Start(file, "")));
            Assert.True(run.ElapsedMilliseconds < 3000, "volume.exe opened its window");
            Assert.Equal(before, File.ReadAllText(file));
        }

        [Fact]
        public void ARepeatedPressStepsTheOpenWindowAndCopiesTheLevel()
        {
            string file = Endpoints("Speakers 0.5 False");
            Process first = StartWindow(file, "0 1");
            Stopwatch second = Stopwatch.StartNew();
            // The second run exits at once with code 0, and the first window takes its step: 0.5
            // plus two sixteenths gives 0.625, copied to Headphones.
            Assert.Equal(0, WaitForExit(Start(file, "0 1")));
            Assert.True(second.ElapsedMilliseconds < 3000, "the second run opened a window of its own");
            WaitForExit(first);
            Assert.Equal(new[] { "Speakers 0.625 False", "Headphones 0.625 False" }, File.ReadAllLines(file));

            // The default switches to Headphones while the window is open: the press steps it.
            first = StartWindow(Endpoints("Speakers 0.5 False"), "0 0");
            // Makes Headphones the default at 0.25, and the sleep gives the open window time to
            // see the change before the press comes; 0.25 + 0.0625 = 0.3125.
            File.WriteAllText(file, "Headphones 0.25 False\nSpeakers 0.5 False\n");
            Thread.Sleep(1000);
            Assert.Equal(0, WaitForExit(Start(file, "0 1")));
            WaitForExit(first);
            Assert.Equal(new[] { "Headphones 0.3125 False", "Speakers 0.3125 False" }, File.ReadAllLines(file));
        }

        [Fact]
        public void AChangeMadeElsewhereIsCopiedAndShownThreeSecondsMore()
        {
            string file = Endpoints("Speakers 0.5 False");
            Process run = StartWindow(file, "0 0");
            // The change comes 1.5 s into the window's time, so closing at least 3 s after it
            // shows the timer restarted.
            Thread.Sleep(1500);
            File.WriteAllText(file, "Speakers 0.25 False\nHeadphones 0.5 False\n");
            Stopwatch shown = Stopwatch.StartNew();
            WaitForExit(run);
            Assert.True(shown.ElapsedMilliseconds >= 3000, "the window closed before 3 s after the change");
            // Speakers' new level of 0.25 has been copied to Headphones.
            Assert.Equal("Headphones 0.25 False", File.ReadAllLines(file)[1]);
        }
    }
}
