using System;

namespace ConvertExcelToVideo4dots
{
    public class Program
    {
        /// <summary>
        /// Extracts the images of the workbook in args[0] for the ranges in args[1] (every sheet
        /// when missing) and prints their paths. Returns 1 with the error on standard error.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            ExceptionHandlersHelper.AddUnhandledExceptionHandlers();

            if (args.Length == 0)
            {
                Console.WriteLine("Usage: App.exe <workbook> [ranges]");
                return 1;
            }

            ExcelImageExtractor extractor = new ExcelImageExtractor();

            if (!extractor.ExtractImages(args[0], args.Length > 1 ? args[1] : ""))
            {
                Console.Error.WriteLine(extractor.err);
                return 1;
            }

            foreach (string filepath in extractor.ExtractedFilepaths)
            {
                Console.WriteLine(filepath);
            }

            return 0;
        }
    }
}
