/*
 * Checks that UpdateUI shows, for each level, the bar resource named by the paired number as the
 * form's background, pixel for pixel, with endpoints read from the test's own file.
 */
using VolumeForm = volume.volume;

namespace volume.Tests
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Resources;
    using Xunit;

    public class BarTests
    {
        [Fact]
        public void UpdateUIShowsTheBarOfTheLevelsBand()
        {
            string file = Path.Combine(Path.GetTempPath(), "volume.Tests.bar.txt");
            File.WriteAllText(file, "Speakers 0.5 False\nHeadphones 0.5 False\n");
            // The endpoints path is read once, on first use of Endpoints in the process, so the
            // variable has to be set before the form is made.
            Environment.SetEnvironmentVariable("COREAUDIO_ENDPOINTS", file);
            ResourceManager resources = new ResourceManager("volume.Properties.Resources", typeof(VolumeForm).Assembly);
            using (VolumeForm form = new VolumeForm())
            {
                // 0.46874 shows bar 8 and 0.46875 shows bar 9, so the pairs pin that boundary as
                // well as both ends.
                foreach (var (level, bar) in new[] { (0f, 1), (0.46874f, 8), (0.46875f, 9), (0.5f, 9), (1.0f, 17) })
                {
                    form.UpdateUI(level);
                    Bitmap shown = (Bitmap)form.BackgroundImage;
                    Bitmap expected = (Bitmap)resources.GetObject("OSD_Volome_bar_" + bar);
                    Assert.Equal(expected.Size, shown.Size);
                    for (int x = 0; x < shown.Width; x++)
                    {
                        for (int y = 0; y < shown.Height; y++)
                        {
                            Assert.True(expected.GetPixel(x, y) == shown.GetPixel(x, y), level + ": not bar " + bar);
                        }
                    }
                }
            }
        }
    }
}
