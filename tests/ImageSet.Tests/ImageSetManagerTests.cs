/*
 * Tests the image-set loader by writing binary PGM files into a temporary folder and loading them
 * through the shared ImageSetManager instance. The helpers build files, read a frame's samples
 * back through its locked raw-data pointer, and check that slice folders come back space-major.
 * Other tests check error messages for bad files, and the release, reload and remove cycle of a
 * loaded set.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace ZalnoVex.AnalysisApplication.ImageSet.Tests
{
    public sealed class ImageSetManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, which
        /// Dispose then deletes with its contents.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "imageset-tests-" + Guid.NewGuid());
        private static ImageSetManager Manager => ImageSetManager.Instance;

        public ImageSetManagerTests() => Directory.CreateDirectory(this.m_Folder);

        public void Dispose() => Directory.Delete(this.m_Folder, true);

        /// <summary>Binary PGM images one after another, with a comment in each header.</summary>
        private static byte[] Pgm(int width, int height, int maxValue, params int[][] images)
        {
            var bytes = new MemoryStream();
            foreach (int[] samples in images)
            {
                // The header is repeated before every image, so a file of several images is a run
                // of complete PGMs, and each one has a comment line the reader must skip.
                byte[] header = Encoding.ASCII.GetBytes($"P5\n# test\n{width} {height}\n{maxValue}\n");
                bytes.Write(header);
                foreach (int sample in samples)
                {
                    // Above 255 each sample takes two bytes, high byte first; for example, 300 is
                    // written as 1 and then 44.
                    if (maxValue > 255)
                        bytes.WriteByte((byte)(sample >> 8));
                    bytes.WriteByte((byte)sample);
                }
            }
            return bytes.ToArray();
        }

        private string Write(string name, byte[] content)
        {
            string path = Path.Combine(this.m_Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
            return path;
        }

        private static unsafe int[] Samples(IImageFrame frame)
        {
            // The unlock sits in finally so that a failed read still releases the frame.
            ushort* samples = frame.LockRawData();
            try
            {
                int count = frame.GeneralImageInfo.ImageWidth * frame.GeneralImageInfo.ImageHeight;
                return Enumerable.Range(0, count).Select(i => (int)samples[i]).ToArray();
            }
            finally
            {
                frame.UnlockRawData();
            }
        }

        /// <summary>Samples of slice s (0-based), phase t: a value above 255 whose two bytes differ, and the next.</summary>
        private static int[] SliceSamples(int s, int t) => new[] { 300 + 1000 * s + 100 * t, 301 + 1000 * s + 100 * t };

        /// <summary>Writes a folder of two slices of three 16-bit frames; slice 2 first, as the folder is read in name order.</summary>
        private string WriteSlicesFolder()
        {
            // Slice 2 is written before slice 1, so the expected order in AssertSpaceMajor can
            // only come from the file names and not from the order of writing.
            for (int s = 1; s >= 0; s--)
                this.Write($"exam/series/{s + 1}.pgm", Pgm(2, 1, 4095, SliceSamples(s, 0), SliceSamples(s, 1), SliceSamples(s, 2)));
            return Path.Combine(this.m_Folder, "exam", "series");
        }

        private static void AssertSpaceMajor(IImageSet imageSet)
        {
            Assert.Equal(2, imageSet.SpaceFramesCount);
            Assert.Equal(3, imageSet.TimeFramesCount);
            for (int s = 0; s < 2; s++)
                for (int t = 0; t < 3; t++)
                    Assert.Equal(SliceSamples(s, t), Samples(imageSet.Frames[s * 3 + t]));
        }

        [Fact]
        public void FolderOfSlicesLoadsSpaceMajorWithLinearLut()
        {
            IImageSet imageSet = Manager.GetImageSet(Manager.LoadImageSet(this.WriteSlicesFolder()), false);

            Assert.Equal(Path.Combine(this.m_Folder, "exam"), imageSet.ExaminationID);
            AssertSpaceMajor(imageSet);

            IProcessingResult lut = imageSet.CalculatedLut;
            // 300 is the smallest sample (slice 0, phase 0) and 1501 is the largest, so the table
            // has 1202 entries running from 0 to 255. Entry 600 stands for value 900, about 600 /
            // 1201 * 255 ≈ 127.
            Assert.Equal(300, lut.MinValue);
            Assert.Equal(1501 - 300 + 1, lut.LookUpTable.Length);
            Assert.Equal(0, lut.LookUpTable[0]);
            Assert.Equal(255, lut.LookUpTable[1501 - 300]);
            Assert.InRange(lut.LookUpTable[600], 120, 135);
        }

        [Fact]
        public void EightBitFileLoads()
        {
            // With a maximum of 255, each sample is one byte.
            Guid id = Manager.LoadImageSet(this.Write("a.pgm", Pgm(3, 1, 255, new[] { 10, 20, 200 })));

            Assert.Equal(new[] { 10, 20, 200 }, Samples(Manager.GetFrameForImageSet(id, 0)));
        }

        [Theory]
        [InlineData("P2 2 1 255\n1 2\n")]
        [InlineData("P5 2 2 255\n\u0001\u0002\u0003")]
        public void BadFileRaisesErrorNamingIt(string content)
        {
            string path = this.Write("bad.pgm", Encoding.Latin1.GetBytes(content));

            Exception exception = Assert.ThrowsAny<Exception>(() => Manager.LoadImageSet(path));
            Assert.Contains(path, exception.Message);
        }

        [Fact]
        public void SliceUnlikeTheFirstRaisesErrorNamingIt()
        {
            // The first slice has two images and the second has one, so the second file is the one
            // that must be named.
            this.Write("unlike/1.pgm", Pgm(2, 1, 255, new[] { 1, 2 }, new[] { 3, 4 }));
            string second = this.Write("unlike/2.pgm", Pgm(2, 1, 255, new[] { 1, 2 }));

            Exception exception = Assert.ThrowsAny<Exception>(() => Manager.LoadImageSet(Path.GetDirectoryName(second)));
            Assert.Contains(second, exception.Message);
        }

        [Fact]
        public void ReleaseDropsSamplesUpdateReadsThemBackForceRemoveRemoves()
        {
            Guid id = Manager.LoadImageSet(this.WriteSlicesFolder());
            IImageSet imageSet = Manager.GetImageSet(id, true);
            bool changed = false;
            imageSet.ChangedEvent += (sender, args) => changed = true;

            // Releasing with false keeps the set but drops the samples of its frames; frame 5 is
            // the last one. Releasing with true later removes the set entirely.
            Manager.ReleaseImageSet(id, false);
            Assert.False(imageSet.Frames[5].IsRawDataAvailable);
            Assert.True(imageSet.Frames[5].IsImageMissing);
            Assert.False(imageSet.FramesConverted);

            // The update reads the samples back in the same order and raises ChangedEvent.
            Manager.UpdateImageSetFrames(id);
            AssertSpaceMajor(imageSet);
            Assert.True(imageSet.FramesConverted);
            Assert.True(changed);

            Manager.ReleaseImageSet(id, true);
            Assert.Null(Manager.GetImageSet(id, false));
        }
    }
}
