// Stand-in for the Quick Access host program (can't be had): one window that loads DarkMode.dll from its own folder,
// starts the plug-in in it and shows the plug-in's switch, doing the host's part of IQuickAccess and no more.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using TsDotNetLib;

namespace QuickAccess
{
    public class QuickAccessWindow : Window, IQuickAccess
    {
        private readonly Dictionary<string, string> _strings = new Dictionary<string, string>
        {
            { "MUI_DarkMode", "Dark Mode" }
        };
        private readonly Log _log;
        private readonly IPlugin _plugin;

        [STAThread]
        public static void Main()
        {
            new Application().Run(new QuickAccessWindow());
        }

        public QuickAccessWindow()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            _log = new Log(Path.Combine(folder, "QuickAccess.log"), "QuickAccess");
            SizeToContent = SizeToContent.WidthAndHeight;

            Assembly plugin = Assembly.LoadFrom(Path.Combine(folder, "DarkMode.dll"));
            _plugin = (IPlugin)Activator.CreateInstance(plugin.GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t)));
            _plugin.Initialize(this, 1);
            Title = _plugin.PluginName;
            Closed += (sender, e) => _plugin.Release();
        }

        public Log Log
        {
            get
            {
                return _log;
            }
        }

        public ToggleSwitchButton CreateQaStyleToggleSwitchButton()
        {
            return new ToggleSwitchButton();
        }

        public void SetPluginControllerUI(Int32 pluginID, UIElement element)
        {
            Content = element;
        }

        public string GetStringByKey(string key)
        {
            return _strings[key];
        }

        public void SendTrackEvent(string action, string category, string label)
        {
            Log.LogWrite(_log, LogType.FILE, "SendTrackEvent", "action: " + action + ", category: " + category + ", label: " + label);
        }

        public void StartLoadingAnimation(Int32 pluginID)
        {
            IsEnabled = false;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void StopLoadingAnimation(Int32 pluginID)
        {
            Mouse.OverrideCursor = null;
            IsEnabled = true;
        }
    }
}
