// Stand-in for Quick Access's host interface (the host program can't be had): what DarkMode calls on its host.
using System;
using System.Windows;
using TsDotNetLib;

namespace QuickAccess
{
    public interface IQuickAccess
    {
        ToggleSwitchButton CreateQaStyleToggleSwitchButton();
        void SetPluginControllerUI(Int32 pluginID, UIElement element);
        string GetStringByKey(string key);
        void SendTrackEvent(string action, string category, string label);
        void StartLoadingAnimation(Int32 pluginID);
        void StopLoadingAnimation(Int32 pluginID);
        Log Log { get; }
    }
}
