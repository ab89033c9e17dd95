using System;
using System.Windows;

namespace WpfApp1
{
    /// <summary>
    /// Starts the program: a window whose content is UserControl1.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            new Application().Run(new Window { Content = new UserControl1() });
        }
    }
}
