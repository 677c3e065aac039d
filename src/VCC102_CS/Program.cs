/*
 * Starts the form with slot number 1 or 2, taken from whichever of two named system-wide mutexes
 * is free, so that a third concurrent launch only shows a message.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace VCC100
{
    static class Program
    {
        static Mutex mutex1 = new System.Threading.Mutex(false, "VCC.100.firstinstance");
        static Mutex mutex2 = new System.Threading.Mutex(false, "VCC.100.secondinstance");
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // A zero timeout makes this a non-blocking try; true means this process now owns slot
            // 1.
            if (mutex1.WaitOne(TimeSpan.Zero, true))
            {
                Application.Run(new Form1(1));
                // Runs only after the form closes, freeing slot 1 for a later launch.
                mutex1.ReleaseMutex();
            }
            else if (mutex2.WaitOne(TimeSpan.Zero, true))
            {
                Application.Run(new Form1(2));
                mutex2.ReleaseMutex();
            }
            else
            {
                MessageBox.Show("Two VCC-100 applications are currently running");
            }
        }
    }
}
