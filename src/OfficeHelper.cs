using System;
using System.Reflection;

namespace ConvertExcelToVideo4dots
{
    public class OfficeHelper
    {
        /// <summary>
        /// The Excel application that every late-bound call goes through. A host may set it
        /// before the extraction; otherwise CreateExcelApplication creates it.
        /// </summary>
        public static object ExcelApp = null;

        public static void CreateExcelApplication()
        {
            if (ExcelApp == null)
            {
                Type excelType = Type.GetTypeFromProgID("Excel.Application");
                ExcelApp = Activator.CreateInstance(excelType);
            }
        }

        public static void QuitExcelApplication()
        {
            if (ExcelApp != null)
            {
                ExcelApp.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, ExcelApp, null);
                ExcelApp = null;
            }
        }

        /// <summary>
        /// Quits every Office application still held here, which is Excel alone.
        /// </summary>
        public static void QuitOfficeApplications()
        {
            QuitExcelApplication();
        }
    }
}
