/*
 * Starts the Windows Forms application and runs frmMain's message loop until that form closes.
 */
using System;
using System.Windows.Forms;

namespace ZalreLor
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new frmMain());
        }
    }
}
