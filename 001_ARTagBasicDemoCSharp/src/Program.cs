/*
 * Starts the Windows Forms message loop on Form1, whose button launches the demo.
 */
using System;
using System.Windows.Forms;

namespace ARTagBasicDemo_CSharp
{
    public class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
