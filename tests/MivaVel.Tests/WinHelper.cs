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
        internal static MainWin Open(bool stopTimer = true)
        {
            var win = new MainWin();
            MainWin.ConfigDirectory = Path.Combine(Path.GetTempPath(), "mivavel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(MainWin.ConfigDirectory);
            bool shown = false;
            win.Shown += (s, e) => { shown = true; if (stopTimer) Get<Timer>(win, "MainTimer").Stop(); };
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
