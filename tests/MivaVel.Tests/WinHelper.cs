using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MivaVel.Tests
{
    /// <summary>
    /// Opens MainWin as the program does, with its settings in a fresh folder, and reads and
    /// calls its private members.
    /// </summary>
    internal static class WinHelper
    {
        internal static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mivavel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Opens MainWin over a settings folder (a new one unless given) holding the INI text and
        /// orders given, and stops its timer once it is shown.
        /// </summary>
        internal static MainWin Open(string dir = null, string ini = null, string orders = null)
        {
            var win = new MainWin();
            MainWin.ConfigDirectory = dir ?? NewDir();
            if (ini != null)
                File.WriteAllText(MainWin.ConfigDirectory + "\\MivaVel.ini", ini);
            if (orders != null)
                File.WriteAllText(MainWin.ConfigDirectory + "\\Orders.csv", orders);
            bool shown = false;
            win.Shown += (s, e) => { shown = true; Get<Timer>(win, "MainTimer").Stop(); };
            win.Show();
            for (int i = 0; i < 200 && !shown; i++)
                Application.DoEvents();
            return win;
        }

        internal static T Get<T>(object obj, string name)
        {
            return (T)obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(obj);
        }

        internal static void Set(object obj, string name, object value)
        {
            obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(obj, value);
        }

        internal static object Call(object obj, string name, params object[] args)
        {
            return obj.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(obj, args);
        }
    }
}
