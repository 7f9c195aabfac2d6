// Stand-in for Excel as the host: hands a stand-in Application to the program through
// OfficeHelper.ExcelApp, then runs the program's own entry point.
using System;
using ConvertExcelToVideo4dots;

namespace Excel
{
    public class Host
    {
        [STAThread]
        public static int Main(string[] args)
        {
            OfficeHelper.ExcelApp = new Application();
            return Program.Main(args);
        }
    }
}
