/*
 * Read loads the whole file into memory and walks one shared position cursor through it: each pass
 * of the do-while parses a P5 header, then its sample block, until the bytes run out. ReadNumber
 * moves that same cursor past whitespace and '#' comments before each header number. CutShort
 * builds the exception thrown wherever the data ends early. The first image fixes the width and
 * height returned through the out parameters, and every later image must match them. Samples
 * always come back as ushort arrays, whether one or two bytes are stored per sample.
 */
using System.Collections.Generic;
using System.IO;

namespace ZalnoVex.AnalysisApplication.ImageSet
{
    /// <summary>
    /// Reads binary PGM files (netpbm P5). A file may hold several images one after another; all
    /// of them must be alike in size.
    /// </summary>
    internal static class PgmReader
    {
        #region Internal Methods
        /// <summary>
        /// Reads every image of the file at <paramref name="path"/>, each as width * height
        /// samples, row-major.
        /// </summary>
        /// <exception cref="InvalidDataException">The file is not a binary PGM file or is cut
        /// short; the message names the file.</exception>
        internal static List<ushort[]> Read(string path, out int width, out int height)
        {
            byte[] bytes = File.ReadAllBytes(path);
            var images = new List<ushort[]>();
            width = 0;
            height = 0;
            int position = 0;
            do
            {
                // Every pass must begin at a "P5" magic. An empty file fails here, and so does
                // non-whitespace data after the last image, because such data keeps the loop
                // going.
                if (position + 1 >= bytes.Length || bytes[position] != 'P' || bytes[position + 1] != '5')
                {
                    throw new InvalidDataException($"'{path}' is not a binary PGM (P5) file.");
                }
                position += 2;
                int imageWidth = ReadNumber(bytes, ref position, path);
                int imageHeight = ReadNumber(bytes, ref position, path);
                int maxValue = ReadNumber(bytes, ref position, path);
                // Two bytes per sample can hold at most 65535, so a larger maxValue cannot be
                // stored.
                if (imageWidth < 1 || imageHeight < 1 || maxValue < 1 || maxValue > 65535)
                {
                    throw new InvalidDataException($"'{path}' has an invalid PGM header.");
                }
                // The first image is always accepted and sets the size; only later images are
                // compared against it.
                if (images.Count > 0 && (imageWidth != width || imageHeight != height))
                {
                    throw new InvalidDataException($"'{path}' holds images of different sizes.");
                }
                width = imageWidth;
                height = imageHeight;

                // Exactly one whitespace byte separates the header from the samples.
                if (position >= bytes.Length)
                {
                    throw CutShort(path);
                }
                if (!IsWhitespace(bytes[position]))
                {
                    throw new InvalidDataException($"'{path}' has an invalid PGM header.");
                }
                position++;

                // For example, a maxValue of 255 gives one byte per sample, while 256 or more
                // gives two bytes.
                int bytesPerSample = maxValue < 256 ? 1 : 2;
                // The product is taken as a long, since something like 70000 * 70000 overflows
                // int. The length check then runs before the array is allocated.
                long sampleCount = (long)width * height;
                if (bytes.Length - position < sampleCount * bytesPerSample)
                {
                    throw CutShort(path);
                }
                var samples = new ushort[sampleCount];
                for (long i = 0; i < sampleCount; i++)
                {
                    if (bytesPerSample == 1)
                    {
                        samples[i] = bytes[position++];
                    }
                    else
                    {
                        // Two-byte samples are read high byte first; bytes 1 and 2 give 1 * 256 +
                        // 2 = 258.
                        samples[i] = (ushort)((bytes[position] << 8) | bytes[position + 1]);
                        position += 2;
                    }
                }
                images.Add(samples);

                // Whitespace after the last image is allowed.
                while (position < bytes.Length && IsWhitespace(bytes[position]))
                {
                    position++;
                }
            }
            while (position < bytes.Length);
            // Every image in the list has width * height samples.
            return images;
        }
        #endregion Internal Methods

        #region Private Methods
        /// <summary>
        /// Skips whitespace and comments, then reads a decimal number of the header.
        /// </summary>
        private static int ReadNumber(byte[] bytes, ref int position, string path)
        {
            // A '#' comment runs up to the line end, and the newline itself is then skipped as
            // whitespace by the next pass of this loop.
            while (position < bytes.Length && (IsWhitespace(bytes[position]) || bytes[position] == '#'))
            {
                if (bytes[position] == '#')
                {
                    while (position < bytes.Length && bytes[position] != '\n' && bytes[position] != '\r')
                    {
                        position++;
                    }
                }
                else
                {
                    position++;
                }
            }
            if (position >= bytes.Length)
            {
                throw CutShort(path);
            }
            long number = 0;
            int start = position;
            // The loop stops as soon as the value exceeds int.MaxValue, so the long accumulator
            // cannot overflow. For example, "2147483648" stops there and is rejected below.
            while (position < bytes.Length && bytes[position] >= '0' && bytes[position] <= '9' && number <= int.MaxValue)
            {
                number = number * 10 + (bytes[position] - '0');
                position++;
            }
            // If position equals start, no digit was found, for instance when a letter stands
            // where a number should be.
            if (position == start || number > int.MaxValue)
            {
                throw new InvalidDataException($"'{path}' has an invalid PGM header.");
            }
            return (int)number;
        }

        private static bool IsWhitespace(byte value)
        {
            // These are the six ASCII whitespace bytes the header allows.
            return value == ' ' || value == '\t' || value == '\n' || value == '\v' || value == '\f' || value == '\r';
        }

        private static InvalidDataException CutShort(string path)
        {
            return new InvalidDataException($"'{path}' is cut short.");
        }
        #endregion Private Methods
    }
}
