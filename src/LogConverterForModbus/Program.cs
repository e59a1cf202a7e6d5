/*
 * Starts the application by setting up WinForms rendering and running the main window until it
 * closes.
 */
using System;
using System.Windows.Forms;

namespace LogConverterForModbus
{
    static class Program
    {
        /// <summary>
        /// entry point
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMain());
        }
    }
}
