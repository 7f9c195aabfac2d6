using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace ConvertExcelToVideo4dots
{
    public class frmOptions
    {
        /// <summary>
        /// The path in folder for image number index of filepath: its name without extension,
        /// "_", the number and ".png".
        /// </summary>
        public static string GetSaveFilepath(string filepath, string folder, int index)
        {
            return Path.Combine(folder, Path.GetFileNameWithoutExtension(filepath) + "_" + index.ToString() + ".png");
        }

        public static void SaveImage(string filepath, Bitmap bmp)
        {
            bmp.Save(filepath, ImageFormat.Png);
        }
    }
}
