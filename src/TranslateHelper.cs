using System;

namespace ConvertExcelToVideo4dots
{
    public class TranslateHelper
    {
        /// <summary>
        /// The program ships in English only, so the text is returned as it is.
        /// </summary>
        public static string Translate(string text)
        {
            return text;
        }
    }
}
