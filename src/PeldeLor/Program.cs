/*
 * Builds the main window, hands it to the Programmer singleton before the message loop starts,
 * then runs the window until it closes.
 */
using System;
using System.Windows.Forms;
using PeldeLor.Core;

namespace PeldeLor
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            MainGUI Gui = new MainGUI();
            Programmer.GetInstance().InitGUI(Gui);
            Application.Run(Gui);
        }
    }
}
