/*
 * Tests ExcelImageExtractor.ExtractImages against the Excel.Application class and the book.xlsx
 * that sits beside the test binaries. Extract installs a new application and checks the return
 * value. The tests then check the extracted paths, the error text, that OfficeHelper.ExcelApp is
 * null again and that the thread culture is kept. The padding test seeds one image and changes
 * Settings.Default.ImageTransition, restoring it in finally so later tests see the old value.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using ConvertExcelToVideo4dots;
using ConvertExcelToVideo4dots.Properties;
using Xunit;

namespace Tests
{
    // Only the empty sheet 2, sheets past the last or a missing file are selected: a non-empty
    // range reaches the WPF clipboard step, which cannot load under Mono.
    public class ExcelImageExtractorTests
    {
        private static readonly string Book = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "book.xlsx");

        private static ExcelImageExtractor Extract(ExcelImageExtractor extractor, string filepath, string ranges, bool expected)
        {
            // A new application is needed on every call because each extraction leaves ExcelApp
            // null, as the asserts below check.
            OfficeHelper.ExcelApp = new Excel.Application();
            Assert.Equal(expected, extractor.ExtractImages(filepath, ranges));
            return extractor;
        }

        [Theory]
        [InlineData("2")]
        [InlineData("5")]
        public void SkipsSheetsOutOfRangeAndEmptyUsedRanges(string ranges)
        {
            // Both inputs must succeed yet yield no file.
            Assert.Empty(Extract(new ExcelImageExtractor(), Book, ranges, true).ExtractedFilepaths);
            Assert.Null(OfficeHelper.ExcelApp);
        }

        [Fact]
        public void MissingWorkbookFailsQuitsExcelAndRestoresCulture()
        {
            string missing = Path.Combine(Path.GetTempPath(), "missing.xlsx");
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // The culture is changed here so the assert below can show that a failing extraction
            // leaves the caller's culture in place.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                ExcelImageExtractor extractor = Extract(new ExcelImageExtractor(), missing, "2", false);
                // Only the prefix up to the path is fixed, so StartsWith is used.
                Assert.StartsWith("Error could not Replace Image for Document : " + missing, extractor.err);
                Assert.Null(OfficeHelper.ExcelApp);
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentCulture.Name);
            }
            finally
            {
                // Puts back the runner's culture whether or not the asserts passed.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// One seeded image is an odd count: transitions 1 and 6 add a padding image (count 2),
        /// while 0 leaves the count at 1.
        /// </summary>
        [Theory]
        [InlineData(1, 2)]
        [InlineData(6, 2)]
        [InlineData(0, 1)]
        public void PadsAnOddImageCountForTransitionsOneAndSix(int transition, int expectedCount)
        {
            // A 30 by 20 image lets the test check that the padding takes the first image's size.
            string first = Path.Combine(Path.GetTempPath(), "first.png");
            using (Bitmap bmp = new Bitmap(30, 20))
            {
                frmOptions.SaveImage(first, bmp);
            }
            ExcelImageExtractor extractor = new ExcelImageExtractor();
            // Sheet 2 adds nothing, so this single path is what makes the count odd.
            extractor.ExtractedFilepaths.Add(first);
            int oldTransition = Settings.Default.ImageTransition;
            Settings.Default.ImageTransition = transition;
            try
            {
                Extract(extractor, Book, "2", true);
            }
            finally
            {
                Settings.Default.ImageTransition = oldTransition;
            }

            Assert.Equal(expectedCount, extractor.ExtractedFilepaths.Count);
            if (expectedCount == 2)
            {
                // The padding is image number 2 of the workbook in the temp folder, for example
                // "book_2.png".
                Assert.Equal(frmOptions.GetSaveFilepath(Book, Path.GetTempPath(), 2), extractor.ExtractedFilepaths[1]);
                using (Bitmap padding = new Bitmap(extractor.ExtractedFilepaths[1]))
                {
                    Assert.Equal(new Size(30, 20), padding.Size);
                    // The centre pixel (15, 10) must be black.
                    Assert.Equal(Color.Black.ToArgb(), padding.GetPixel(15, 10).ToArgb());
                }
            }
        }
    }
}
