/*
 * Starts the application by running the retail payment form until it is closed.
 */
using System;
using System.Windows.Forms;

namespace Torvoza.Base
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new FormRetailPayment());
        }
    }
}
