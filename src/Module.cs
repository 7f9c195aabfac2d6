/*
 * Keeps a shared temporary-file list and shows error dialogs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ConvertExcelToVideo4dots
{
    public class Module
    {
        public static List<string> GeneratedTemporaryFiles = new List<string>();

        public static void ShowError(string msg, string details)
        {
            // A blank line separates message and details; the caption passes through
            // TranslateHelper.Translate, which returns it unchanged.
            MessageBox.Show(msg + "\r\n\r\n" + details, TranslateHelper.Translate("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
