// Stand-in for Quick Access's plug-in interface (the host program can't be had): the members that DarkMode implements.
using System;

namespace QuickAccess
{
    public interface IPlugin
    {
        int Initialize(IQuickAccess host, Int32 pluginID);
        int Release();
        void ProcessMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);
        string PluginName { get; set; }
        string PluginDescription { get; set; }
        bool CanNotify { get; }
        bool NotificationEnabled { get; set; }
    }

    public enum ErrorCode
    {
        NO_ERROR = 0
    }
}
