/*
 * Turns worksheets of an Excel workbook into a numbered series of bitmap tiles in the temp folder
 * by driving Excel through late-bound COM calls. ExtractImages picks the sheets and ranges and has
 * Excel copy each range as a picture. It then starts SaveInlineShape on its own STA thread and
 * waits for it; that method reads the clipboard, saves the bitmap and cuts it into tiles. Both
 * methods append to ExtractedFilepaths and err, and file names come from the current count of that
 * list, so list order and numbering stay in step. For some transition settings a black frame pads
 * the list to an even length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;

namespace ConvertExcelToVideo4dots
{
    public class ExcelImageExtractor
    {
        /// <summary>
        /// Output files in the order produced: every tile, then at most one black padding frame.
        /// Neither list is cleared by ExtractImages, so a second call on the same instance appends
        /// and continues the numbering.
        /// </summary>
        public List<String> ExtractedFilepaths = new List<string>();
        /// <summary>
        /// One entry per range whose clipboard bitmap was saved, not one per tile; its
        /// ImageFilepath is the .png path handed to SaveInlineShape.
        /// </summary>
        public List<FromToWordImage> ExtractedFromToWordImages = new List<FromToWordImage>();
        /// <summary>
        /// Error text collected by both methods; ExtractImages clears it at the start and treats
        /// any text left at the end as failure, so a tile error on the worker thread also makes it
        /// return false.
        /// </summary>
        public string err = "";
        /// <summary>
        /// Opens the workbook at filepath and writes one or more bitmap tiles per selected sheet or
        /// range. The output paths are appended to ExtractedFilepaths in order. Returns false with
        /// the reason in err if any Excel call or picture step fails; the thread culture is
        /// restored either way.
        /// </summary>
        public bool ExtractImages(String filepath,String slideranges)
        {
            err = "";

            Object oSheets = null;
            Object oRows = null;
            Object oCols = null;
            Object oRowCount = null;
            Object oColCount = null;
            Object oWorkbooks = null;
            Object oWBOpen = null;
            Object oSheetCount = null;

            var oldCI = Thread.CurrentThread.CurrentCulture;
            // The culture is switched for all the Excel calls below and restored in the finally
            // block on every exit, including a failed return.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                        
            try
            {
                OfficeHelper.CreateExcelApplication();

                oWorkbooks = OfficeHelper.ExcelApp.GetType().InvokeMember("Workbooks", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, OfficeHelper.ExcelApp, null);
                oWBOpen = oWorkbooks.GetType().InvokeMember("Open",BindingFlags.InvokeMethod | BindingFlags.GetProperty,null,oWorkbooks,new object[]{filepath});
                System.Threading.Thread.Sleep(200);

                oSheets = oWBOpen.GetType().InvokeMember("Sheets", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, oWBOpen, null);                
                oSheetCount = oSheets.GetType().InvokeMember("Count", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, oSheets, null);


                // Count comes back boxed; the cast expects an int, and a failing cast goes to the
                // catch block.
                int count = (int)oSheetCount;


                StringRange sr = new StringRange(slideranges);

                // Excel sheet indexes are 1-based, so the loop runs from 1 to count and passes the
                // same index to Sheets(i).
                for (int i = 1; i <= count; i++)
                {
                    if (!sr.IsInRange(i))
                    {
                        continue;
                    }
                	
                	Object oSheet = oWBOpen.GetType().InvokeMember( "Sheets", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, oWBOpen, new object[] {i });
                    oSheet.GetType().InvokeMember( "Activate", BindingFlags.InvokeMethod, null, oSheet, null);


                    Object rng = null;

                    // With no ranges given, the else branch copies each sheet's used range;
                    // otherwise each comma-separated entry is tried on its own, so one sheet can
                    // yield several pictures.
                    if (slideranges != string.Empty)
                    {
                        string[] rs = slideranges.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                        for (int j = 0; j < rs.Length; j++)
                        {
                            // Each entry is tested again by itself, so only entries that accept
                            // sheet i produce a picture on it.
                            StringRange rng2 = new StringRange(rs[j]);
                            if (!rng2.IsInRange(i))
                            {
                                continue;
                            }

                            // The colons decide the range: two colons, as in "2:A1:C5", take
                            // everything after the first colon ("A1:C5"); one colon, as in
                            // "A1:C5", passes the whole entry as the address; none falls back to
                            // the used range.
                            int iFirstColon = rs[j].IndexOf(":");
                            int iSecondColon = -1;
                            // The length check keeps the search start inside the string; with no
                            // colon iFirstColon is -1, so the search starts at 0 and also finds
                            // nothing.
                            if (rs[j].Length > iFirstColon + 1)
                            {
                                iSecondColon = rs[j].IndexOf(":", iFirstColon + 1);
                            }
                           
                            if(iFirstColon >= 0 && iSecondColon >= 0)
                            {
                                String sAddresse = rs[j].Substring(iFirstColon + 1);
                                rng = oSheet.GetType().InvokeMember("Range", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, oSheet, new object[] { sAddresse });
                            }
                            else if (iFirstColon >= 0 && iSecondColon < 0)
                            {
                                string sAddresse = rs[j];

                                rng = oSheet.GetType().InvokeMember("Range", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, oSheet, new object[] { sAddresse });
                            }
                            else
                            {
                                rng = oSheet.GetType().InvokeMember("UsedRange", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, oSheet, null);
                            }
                            oRows = rng.GetType().InvokeMember("Rows", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, rng, null);
                            oCols = rng.GetType().InvokeMember("Columns", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, rng, null);
                            oRowCount = oRows.GetType().InvokeMember("Count", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, oRows, null);
                            oColCount = oCols.GetType().InvokeMember("Count", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, oCols, null);
                            
                
                            
                            int oColCountInt = (int)oColCount;
                            int oRowCountInt = (int)oRowCount;

                            // A range is skipped, with no picture taken, only when both its row
                            // and column counts are zero.
                            if (oColCountInt == 0 && oRowCountInt == 0)
                            {
                                continue;
                            }

                            // Positional CopyPicture arguments: appearance 1 and format 2, which
                            // in Excel's enumerations are screen appearance and bitmap format, so
                            // SaveInlineShape can read a bitmap from the clipboard.
                            object[] args = new object[] { 1, 2 };

                            rng.GetType().InvokeMember("CopyPicture", BindingFlags.InvokeMethod, null, rng, args);
                            // The name uses the next free number, e.g. Image4.png after three
                            // files; this .png is not written here, SaveInlineShape writes
                            // Image4.png.bmp and names its tiles from the count again.
                            string p = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Image" + (ExtractedFilepaths.Count + 1).ToString() + ".png");
                            

                            FromToWordImage owim = new FromToWordImage();
                            owim.WordFilepath = filepath;
                            owim.ImageFilepath = p;

                            
                            // System.Windows.Clipboard needs an STA thread, hence the dedicated
                            // thread; Join blocks until the clipboard is read, so the next
                            // CopyPicture cannot replace it and the two threads never touch
                            // ExtractedFilepaths or err at once.
                            Thread getPicThread = new Thread(new ParameterizedThreadStart(SaveInlineShape));
                            getPicThread.SetApartmentState(ApartmentState.STA);
                            getPicThread.Start(owim);
                            getPicThread.Join();


                            // References are dropped so the collector can release these COM
                            // wrappers; the workbook objects are dropped the same way before the
                            // GC.Collect below.
                            rng = null;
                            oCols = null;
                            oColCount = null;
                            oRows = null;
                            oRowCount = null;
                        }
                    }
                    else
                    {
                        // No ranges given: the sheet's whole used range is copied, with the same
                        // empty check, naming and STA hand-off as above.
                        rng = oSheet.GetType().InvokeMember("UsedRange", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, oSheet, null);


                        oRows = rng.GetType().InvokeMember("Rows", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, rng, null);
                        oCols = rng.GetType().InvokeMember("Columns", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, rng, null);
                        oRowCount = oRows.GetType().InvokeMember("Count", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, oRows, null);
                        oColCount = oCols.GetType().InvokeMember("Count", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, oCols, null);
                        
                
                        
                        int oColCountInt = (int)oColCount;
                        int oRowCountInt = (int)oRowCount;

                        if (oColCountInt == 0 && oRowCountInt == 0)
                        {
                            continue;
                        }                        

                        object[] args = new object[] { 1, 2 };

                        rng.GetType().InvokeMember("CopyPicture", BindingFlags.InvokeMethod, null, rng, args);
                        string p = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Image" + (ExtractedFilepaths.Count + 1).ToString() + ".png");
                        

                        FromToWordImage owim = new FromToWordImage();
                        owim.WordFilepath = filepath;
                        owim.ImageFilepath = p;

                        
                        Thread getPicThread = new Thread(new ParameterizedThreadStart(SaveInlineShape));
                        getPicThread.SetApartmentState(ApartmentState.STA);
                        getPicThread.Start(owim);
                        getPicThread.Join();
                    }
                    oSheet = null;
                }

                // For transition settings 1 and 6, an odd number of files gets one black frame the
                // size of the first file, e.g. 3 tiles become 4 files; an even count is left as it
                // is.
                if (Properties.Settings.Default.ImageTransition == 1 || Properties.Settings.Default.ImageTransition == 6)
                {
                    if (ExtractedFilepaths.Count % 2 == 1)
                    {
                        if (ExtractedFilepaths.Count > 0)
                        {
                            // The first image is opened only to read its size and is disposed
                            // before the new frame is drawn.
                            Bitmap backImage = (Bitmap)Image.FromFile(ExtractedFilepaths[0]);
                            int w = backImage.Width;
                            int h = backImage.Height;
                            backImage.Dispose();
                            Bitmap newBM = new Bitmap(w, h);

                            using (Graphics g = Graphics.FromImage(newBM))
                            {
                                g.Clear(Color.Black);
                            }

                            // The padding frame is named and saved by frmOptions helpers rather
                            // than the tile code, and is appended last.
                            string savefilename = frmOptions.GetSaveFilepath(filepath, Path.GetTempPath(), ExtractedFilepaths.Count + 1);
                            frmOptions.SaveImage(savefilename, newBM);
                            newBM.Dispose();
                            ExtractedFilepaths.Add(savefilename);
                        }
                    }
                }

                oSheets = null;
                oSheetCount = null;
                oWorkbooks = null;
                oWBOpen = null;

                // Collecting and waiting for finalizers after the references are cleared lets the
                // COM wrappers be released before Excel and the other Office applications are
                // quit.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                OfficeHelper.QuitExcelApplication();

                OfficeHelper.QuitOfficeApplications();

                // True only if no step, including any run of SaveInlineShape, left text in err.
                return err == "";
            }
            catch (Exception ex)
            {
                // Any failure, including a cast of a Count value, ends the whole extraction and quits
                // Excel, which closes the workbook. Files already added stay in ExtractedFilepaths.
                err += TranslateHelper.Translate("Error could not Replace Image for Document") + " : " + filepath + "\r\n" + ex.Message;
                // Quitting is attempted once more and its own failure ignored, so the message
                // built above is what the caller sees.
                try
                {
                    OfficeHelper.QuitExcelApplication();
                }
                catch { }
                return false;
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = oldCI;
            }

            
        }        
        
            
        /// <summary>
        /// Copies a WPF BitmapSource into a new GDI+ bitmap of the same pixel size in 32bpp
        /// premultiplied ARGB. Int32Rect.Empty copies the whole source and the buffer size is
        /// Height × Stride; for a 100×50 image the stride is 400 bytes and the buffer 20,000 bytes.
        /// </summary>
        private Bitmap GetBitmap(System.Windows.Media.Imaging.BitmapSource source)
        {
            Bitmap bmp = new Bitmap(
              source.PixelWidth,
              source.PixelHeight,
              System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            System.Drawing.Imaging.BitmapData data = bmp.LockBits(
              new System.Drawing.Rectangle(System.Drawing.Point.Empty, bmp.Size),
              System.Drawing.Imaging.ImageLockMode.WriteOnly,
              System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            source.CopyPixels(
              System.Windows.Int32Rect.Empty,
              data.Scan0,
              data.Height * data.Stride,
              data.Stride);
            // Unlocking commits the copied pixels to the bitmap before it is returned.
            bmp.UnlockBits(data);
            return bmp;
        }

        
        /// <summary>
        /// Runs on the STA thread. It saves the clipboard bitmap as the ".bmp" file next to the
        /// path in owim, then cuts it into tiles of at most ImageWidth x ImageHeight. An exception
        /// is added to err. If no bitmap is on the clipboard no file is added and nothing is
        /// reported.
        /// </summary>
        protected void SaveInlineShape(Object owim)
        {
            try
            {
                if (System.Windows.Clipboard.GetDataObject() != null)
                {
                    System.Windows.IDataObject data = System.Windows.Clipboard.GetDataObject();

                    if (data.GetDataPresent(System.Windows.DataFormats.Bitmap))
                    {
                        // GetData is asked to convert, and the result is cast to InteropBitmap;
                        // any other type throws and ends up in err.
                        System.Windows.Interop.InteropBitmap image = (System.Windows.Interop.InteropBitmap)data.GetData(System.Windows.DataFormats.Bitmap, true);
                        Bitmap bmp = GetBitmap(image);
                                              
                        

                        FromToWordImage p = owim as FromToWordImage;
                        string pngfilepath = p.ImageFilepath;
                        string tempbmpfilepath = pngfilepath + ".bmp";
                        // Stale files of the same names are removed first; a failed delete is
                        // ignored here.
                        if (System.IO.File.Exists(pngfilepath))
                        {
                            try
                            {
                                System.IO.File.Delete(pngfilepath);
                            }
                            catch { }
                        }
                        if (System.IO.File.Exists(tempbmpfilepath))
                        {
                            try
                            {
                                System.IO.File.Delete(tempbmpfilepath);
                            }
                            catch { }
                        }

                        // The clipboard bitmap is written to the .png.bmp file, disposed and
                        // reloaded from that file, and the tiles are cut from the reloaded copy.
                        bmp.Save(tempbmpfilepath, System.Drawing.Imaging.ImageFormat.Bmp);

                        int ix = 0;
                        int iy = 0;

                        int iw = 0;
                        int ih = 0;

                        bmp.Dispose();
                        bmp = null;

                        bmp = new Bitmap(tempbmpfilepath);



                        // Tiles are cut row by row, left to right, each at most ImageWidth ×
                        // ImageHeight, with smaller tiles at the right and bottom edges. For
                        // 2500×1000 with 1000×720, the row at y 0 gives widths 1000, 1000, 500 of
                        // height 720 and the row at y 720 the same widths of height 280: six
                        // tiles.
                        while (true)
                        {



                            // A zero ImageWidth or ImageHeight setting gives a zero-sized Bitmap,
                            // which throws and is reported in err.
                            iw = Math.Min(bmp.Width - ix, Properties.Settings.Default.ImageWidth);
                            ih = Math.Min(bmp.Height - iy, Properties.Settings.Default.ImageHeight);



                            Bitmap newBM = new Bitmap(iw, ih);
                            using (Graphics g = Graphics.FromImage(newBM))
                            {
                                // White fill under the copied pixels, so transparent areas of the
                                // source come out white.
                                g.Clear(Color.White);
                                g.DrawImage(bmp, new Rectangle(0, 0, iw, ih), new Rectangle(ix, iy, iw, ih), GraphicsUnit.Pixel);
                            }

                            // Each tile takes the next number from the count, so tiles of later
                            // ranges continue the series, e.g. Image4.bmp, Image5.bmp.
                            string tempbmpfilepath2 = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Image" + (ExtractedFilepaths.Count + 1).ToString() + ".bmp");

                            if (System.IO.File.Exists(tempbmpfilepath2))
                            {
                                try
                                {
                                    System.IO.File.Delete(tempbmpfilepath2);
                                }
                                catch { }
                            }


                            newBM.Save(tempbmpfilepath2, System.Drawing.Imaging.ImageFormat.Bmp);
                            newBM.Dispose();
                            
                            ExtractedFilepaths.Add(tempbmpfilepath2);
                            Module.GeneratedTemporaryFiles.Add(tempbmpfilepath2);

                            // After a row's last tile, x returns to 0 and y moves by that tile's
                            // height, which is the row's height; the loop ends once y reaches the
                            // bottom.
                            ix += iw;
                            if (ix >= bmp.Width)
                            {
                                ix = 0;
                                iy += ih;
                            }

                            if (iy >= bmp.Height)
                            {
                                break;
                            }
                        }



                        bmp.Dispose();
                        bmp = null;

                        // The intermediate .bmp is registered only after every tile has been
                        // saved, and one ExtractedFromToWordImages entry is added for the whole
                        // picture.
                        Module.GeneratedTemporaryFiles.Add(tempbmpfilepath);

                        ExtractedFromToWordImages.Add(p);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure part way through keeps the tiles already added; the message makes
                // ExtractImages return false.
                err += ex.Message + "\r\n";
            }
        }


    }
}
