using System;
using System.Windows.Forms;

namespace ConvertExcelToVideo4dots
{
    class ExceptionHandlersHelper
    {
        /// <summary>
        /// Register once at startup. AppDomain.UnhandledException covers exceptions on any thread.
        /// Application.ThreadException covers exceptions raised on Windows Forms UI threads.
        /// </summary>
        public static void AddUnhandledExceptionHandlers()
        {
            //Add an UnhandledException exception handler, to be informed of any unhandled program exceptions.
            AppDomain currentDomain = AppDomain.CurrentDomain;
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(myExceptionHandler);    //Add the handler

            //Add a ThreadException handler, to be informed of any unhandled Windows Forms thread exceptions.
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(myThreadExceptionHandler);
        }

        /// <summary>
        /// This handler only shows the error. Whether the process ends afterwards is decided by the
        /// runtime, not here.
        /// </summary>
        private static void myExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            Module.ShowError(TranslateHelper.Translate("Unspecified Error"), ex.ToString());            
        }

        private static void myThreadExceptionHandler(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            Module.ShowError(TranslateHelper.Translate("Unspecified Error"), e.Exception.ToString());
        }
    }
}
