/*
 * Shows a host-provided toggle switch that reflects and changes the Windows dark theme for the
 * current user. Initialize resolves the theme key under HKEY_USERS and starts a registry
 * key-change watcher on it. It then reads AppsUseLightTheme and SystemUsesLightTheme from
 * HKEY_CURRENT_USER to set the switch, and hands the switch to the host. Flipping the switch
 * writes both values: 0 when checked, 1 when unchecked. When a watcher event fires, both values
 * are read again and the switch is updated, on the switch's dispatcher thread if needed. The
 * switch is checked only when both values read as 0.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using QuickAccess;
using System.Windows;
using TsDotNetLib;
using System.Reflection;
using System.Management;
using System.Windows.Threading;

namespace DarkMode
{
    /// <summary>
    /// Plug-in object the host creates and drives through IPlugin; Initialize must run before any
    /// event handler, because every handler uses _host and _radioBtn.
    /// </summary>
    public class DarkMode : IPlugin
    {
        #region 變數
        private IQuickAccess _host;
        private Int32 _pluginID;
        private string _pluginName;
        private string _pluginDescription;
        /// <summary>
        /// Stays null unless logging is enabled for this assembly in Initialize; every Log.LogWrite
        /// call passes it as it is.
        /// </summary>
        private Log _log;

        /// <summary>
        /// The switch the host creates in Initialize; the UI handler writes the registry from it,
        /// and the watcher handlers set its IsChecked.
        /// </summary>
        private ToggleSwitchButton _radioBtn;

        private RegistryMonitor.RegistryKeyChange keychange;
        /// <summary>
        /// Holds the key watcher from the most recent keyChange_win32 call; each call replaces the
        /// reference.
        /// </summary>
        private RegistryMonitor.RegistryKeyChange keychange_win32;
        private RegistryMonitor.RegistryValueChange valuechange_win32;

        /// <summary>
        /// Index 0 is the webcam consent key, used only to find a user hive; index 1 is the
        /// Personalize theme key that gets watched. InitializeREG prefixes both entries in place.
        /// </summary>
        private string[] txbKeyPath;
        /// <summary>
        /// HKLM key whose value named after this assembly turns file logging on.
        /// </summary>
        private const string LOG_REGISTRY_PATH = @"SOFTWARE\OEM\Quick Access\Log";
        private const string QA_REG_PATH = @"SOFTWARE\OEM\Quick Access";
        private const string QA_FEATURES_PATH = @"SOFTWARE\OEM\Metadata\Quick Access Features";

        private string uwp_keypath = @"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\CapabilityAccessManager\\ConsentStore\\webcam\\NonPackaged";
        /// <summary>
        /// Initial values are replaced by entries of txbKeyPath once GetRegistryKey runs.
        /// </summary>
        private string win32_keypath = @"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes";
        #endregion

        #region IPlugin
        /// <summary>
        /// Initialize a plug-in and passes host interface and Id that assigned by host
        /// </summary>
        /// <param name="host"></param>
        /// <param name="pluginID"></param>
        /// <returns></returns>
        public int Initialize(IQuickAccess host, Int32 pluginID)
        {
            _host = host;
            _pluginID = pluginID;
            // Keeps the simple assembly name, the text before the first comma; for example
            // "DarkMode, Version=…, Culture=…" yields "DarkMode".
            string assemblyname = System.Reflection.Assembly.GetExecutingAssembly().FullName.Split(new char[] { ',' })[0];

            #region LOG初始化
            // Logging is opt-in: the file is created only if a value with the assembly name exists
            // under the log key. The file goes to PROGRAMDATA\OEM\Quick
            // Access\Log\<user>_<assembly>.log, one per Windows user.
            if (TsDotNetLib.Registry.ValueExistsLM(LOG_REGISTRY_PATH, assemblyname))//判斷log key
            {
                string ProgramData = Environment.GetEnvironmentVariable("PROGRAMDATA");
                string LogPath = ProgramData + @"\OEM\Quick Access\Log\" + Environment.UserName + "_" + assemblyname + ".log";
                _log = new Log(LogPath, assemblyname);
            }
            #endregion

            // These must be assigned before GetRegistryKey, which prefixes them with a HKEY_USERS
            // subkey name. Run that step only once, since a second run would add a second prefix.
            txbKeyPath = new string[]
                {
                    @"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\CapabilityAccessManager\\ConsentStore\\webcam",
                    @"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize"
                };
            
            GetRegistryKey();

            // Reads txbKeyPath[1] after GetRegistryKey, so the path carries the user-hive prefix
            // if one was found.
            win32_keypath = txbKeyPath[1];
            List<string> win32_keypath_monitor = new List<string>();
            win32_keypath_monitor.Add(win32_keypath);
            keyChange_win32(win32_keypath_monitor);
            int appsUseLightTheme_value = 0;
            int systemUsesLightTheme_value = 0;
            try
            {
                // Registry.GetValue returns null when the value is missing, and
                // Convert.ToInt32(null) gives 0, so an absent value counts as dark. If the first
                // read throws, the second is skipped and stays 0.
                appsUseLightTheme_value = Convert.ToInt32(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", "AppsUseLightTheme", null));
                systemUsesLightTheme_value = Convert.ToInt32(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", "SystemUsesLightTheme", null));
            }
            catch (Exception ex)
            {
                Log.LogWrite(_log, LogType.ERROR, MethodBase.GetCurrentMethod().Name, "Exception:" + ex.ToString());
            }
            _radioBtn = _host.CreateQaStyleToggleSwitchButton();
            Log.LogWrite(_log, LogType.FILE, MethodBase.GetCurrentMethod().Name, "appsUseLightTheme_value:" + appsUseLightTheme_value.ToString());
            Log.LogWrite(_log, LogType.FILE, MethodBase.GetCurrentMethod().Name, "systemUsesLightTheme_value:" + systemUsesLightTheme_value.ToString());
            // Example: apps=0 and system=0 gives a checked switch (dark). apps=1 and system=0
            // gives unchecked, because both values must be 0.
            if (appsUseLightTheme_value == 0 && systemUsesLightTheme_value == 0)
            {
                _radioBtn.IsChecked = true;
                Log.LogWrite(_log, LogType.FILE, MethodBase.GetCurrentMethod().Name, "_radioBtn.IsChecked = true");
            }
            else
            {
                _radioBtn.IsChecked = false;
                Log.LogWrite(_log, LogType.FILE, MethodBase.GetCurrentMethod().Name, "_radioBtn.IsChecked = false");
            }

            // The handler is attached only after the initial IsChecked is set, so setting the
            // starting state never reaches the write-back code.
            _radioBtn.ToggleSwitchButtonChange += radioBtn_RadioChanged;

            // Hands the switch to the host for display. The automation name then uses the same
            // localized key as PluginName.
            _host.SetPluginControllerUI(_pluginID, _radioBtn);
            _radioBtn.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, _host.GetStringByKey("MUI_DarkMode"));
                                   
            return (int)ErrorCode.NO_ERROR;
        }

        /// <summary>
        /// Release a plug-in
        /// </summary>
        /// <returns></returns>
        public int Release()
        {
            // Reports success to the host without further work.
            return (int)ErrorCode.NO_ERROR;
        }

        /// <summary>
        /// Window messages forwarded by the host are ignored.
        /// </summary>
        public void ProcessMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam)
        {

        }
        #endregion

        #region 事件
        /// <summary>
        /// Runs on the UI thread when the user flips the switch. IsChecked is read again after the
        /// await, so the write matches the switch state at that moment.
        /// </summary>
        private async void radioBtn_RadioChanged(object sender, RoutedEventArgs e)
        {
            //當按鈕按下，改變暗模式狀態
            try
            {
                ToggleSwitchButton radioBtn = (ToggleSwitchButton)sender;

                string an_action = radioBtn.IsChecked ? "On" : "Off";
                // The tracking action is "On" when the switch is now checked and "Off" otherwise.
                _host.SendTrackEvent(an_action, "FunctionControl", "DarkMode");

                _host.StartLoadingAnimation(_pluginID);

                // Waits 100 ms on a thread-pool thread so the host's loading animation can start
                // before the registry writes.
                await Task.Run(() => {
                    Thread.Sleep(100);
                });
                string APPS_USE_LIGHT_THEME = "AppsUseLightTheme";
                string SYSTEM_USES_LIGHT_THEME = "SystemUsesLightTheme";
                // Both values are always written together, so the checked rule (both 0) and the
                // unchecked state (both 1) stay consistent with how Initialize and the watchers
                // read them.
                if (radioBtn.IsChecked)
                {
                    //啟動暗模式
                    Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", APPS_USE_LIGHT_THEME, 0, Microsoft.Win32.RegistryValueKind.DWord);
                    Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", SYSTEM_USES_LIGHT_THEME, 0, Microsoft.Win32.RegistryValueKind.DWord);
                }
                else
                {
                    //關閉暗模式
                    Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", APPS_USE_LIGHT_THEME, 1, Microsoft.Win32.RegistryValueKind.DWord);
                    Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", SYSTEM_USES_LIGHT_THEME, 1, Microsoft.Win32.RegistryValueKind.DWord);
                }

                // If the watched key is this user's hive, these writes also raise the key-change
                // event. That handler re-reads the values and sets the switch to the state it
                // already has.
                _host.StopLoadingAnimation(_pluginID);

            }
            catch (Exception ex)
            {
                // Errors here are logged through the host's log, not _log.
                Log.LogWrite(_host.Log, LogType.ERROR, MethodBase.GetCurrentMethod().Name, "An error occurred: " + ex.Message);
            }
        }
        #endregion


        #region 自定義函式
        /// <summary>
        /// The getter fetches the localized "MUI_DarkMode" string on every read, so a value
        /// assigned through the setter is replaced on the next get.
        /// </summary>
        public string PluginName
        {
            get
            {
                _pluginName = _host.GetStringByKey("MUI_DarkMode");
                return _pluginName;
            }
            set
            {
                _pluginName =value;

            }
        }
        public string PluginDescription
        {
            // Always returns an empty description, whatever was last set.
            get
            {
                _pluginDescription = string.Empty;
                return _pluginDescription;
            }
            set
            {
                _pluginDescription = value;
            }
        }

        /// <summary>
        /// This plug-in never raises notifications.
        /// </summary>
        public bool CanNotify
        {
            get
            {
                return false;
            }
        }

        public bool NotificationEnabled
        {
            get
            {
                return false;
            }
            // Assignments are ignored; the getter always returns false.
            set
            {
            }
        }

        /// <summary>
        /// Called once from Initialize: it resolves the user-hive prefix, then starts a watcher on
        /// the Personalize key. The webcam path is only stored in uwp_keypath here.
        /// </summary>
        public void GetRegistryKey()
        {
            InitializeREG();

            win32_keypath = txbKeyPath[1];
            List<string> win32_keypath_monitor = new List<string>();
            win32_keypath_monitor.Add(win32_keypath);
            keyChange_win32(win32_keypath_monitor);

            uwp_keypath = txbKeyPath[0];
            List<string> uwp_keypath_monitor = new List<string>();
            uwp_keypath_monitor.Add(uwp_keypath);

        }


        /// <summary>
        /// Finds the first subkey of HKEY_USERS, in enumeration order, that contains the webcam
        /// consent key, and prefixes every txbKeyPath entry with that subkey name. If
        /// HKEY_CURRENT_USER has no subkeys, or no user subkey matches, the paths stay unprefixed.
        /// </summary>
        private void InitializeREG()
        {
            try
            {
                if (keychange != null)
                {
                    keychange.Stop();
                }
                // An empty current-user hive ends the search early and leaves txbKeyPath as
                // assigned in Initialize.
                if (Microsoft.Win32.Registry.CurrentUser.SubKeyCount == 0)
                    return;
                string[] users = Microsoft.Win32.Registry.Users.GetSubKeyNames();
                for (int i = 0; i < users.Length; i++)
                {
                    //varify reg exist or get null reference
                    if (Microsoft.Win32.Registry.Users.OpenSubKey(users[i] + "\\\\" + txbKeyPath[0]) != null)
                    {
                        // Example: a subkey named U matches, so "SOFTWARE\\…\\Personalize" becomes
                        // U + "\\\\" + "SOFTWARE\\…\\Personalize". The break right after stops any
                        // later subkey from adding a second prefix.
                        for (int j = 0; j < txbKeyPath.Length; j++)
                        {
                            txbKeyPath[j] = users[i] + "\\\\" + txbKeyPath[j];
                        }
                        break;
                    }
                    else
                        continue;
                }
            }
            catch (Exception ex)
            {
                // Any exception during the search is logged, and the paths are left as far as the
                // loop got.
                Log.LogWrite(_log, LogType.ERROR, MethodBase.GetCurrentMethod().Name, "Exception:" + ex.ToString());
            }
        }

        /// <summary>
        /// Creates a key watcher on the HKEY_USERS hive for the given paths, attaches the
        /// key-change handler, and starts it. If it fails, the exception goes to the console and
        /// the log, and the field may still reference a watcher that did not start.
        /// </summary>
        public void keyChange_win32(List<string> keypath)
        {
            //http://msdn.microsoft.com/en-us/library/windows/desktop/aa393042(v=vs.85).aspx

            try
            {
                keychange_win32 = new RegistryMonitor.RegistryKeyChange("HKEY_USERS", keypath);
                keychange_win32.RegistryKeyChanged += new EventHandler<RegistryMonitor.RegistryKeyChangedEventArgs>(keychange_RegistryKeyChanged_win32);
                keychange_win32.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Log.LogWrite(_log, LogType.ERROR, MethodBase.GetCurrentMethod().Name, "Exception:" + ex.ToString());
            }
        }

        /// <summary>
        /// Value-level counterpart of keyChange_win32: it watches the named values under a single
        /// key in HKEY_USERS and routes events to valuechange_RegistryValueChanged_win32.
        /// </summary>
        public void valueChange_win32(string keypath, List<string> keyvalue)
        {
            //http://msdn.microsoft.com/en-us/library/windows/desktop/aa393042(v=vs.85).aspx
            try
            {
                valuechange_win32 = new RegistryMonitor.RegistryValueChange("HKEY_USERS", keypath, keyvalue);
                valuechange_win32.RegistryValueChanged += new EventHandler<RegistryMonitor.RegistryValueChangedEventArgs>(valuechange_RegistryValueChanged_win32);
                valuechange_win32.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Log.LogWrite(_log, LogType.ERROR, MethodBase.GetCurrentMethod().Name, "Exception:" + ex.ToString());
            }
        }

        /// <summary>
        /// Raised by the value watcher, not on the UI thread unless CheckAccess says otherwise. The
        /// summary text goes only to the console, and the switch state is always derived from a
        /// fresh read of both values, not from the event data.
        /// </summary>
        public void valuechange_RegistryValueChanged_win32(object sender, RegistryMonitor.RegistryValueChangedEventArgs e)
        {
            try
            {
                // TIME_CREATED is treated as a Windows FILETIME (100-ns ticks since 1601) and
                // converted to local time for the message.
                string text = string.Format("RegistryValueChangeEvent detected at {0} Event data: Hive: {1} KeyPath: {2} ValueName: {3}",
                DateTime.FromFileTime((long)e.RegistryValueChangeData.TIME_CREATED).ToString(),
                e.RegistryValueChangeData.Hive,
                e.RegistryValueChangeData.KeyPath,
                e.RegistryValueChangeData.ValueName
                );

                Console.WriteLine("value change" + text);
                // Same defaults as Initialize: a missing or unreadable value is treated as 0, i.e.
                // dark.
                int appsUseLightTheme_value = 0;
                int systemUsesLightTheme_value = 0;
                try
                {
                    appsUseLightTheme_value = Convert.ToInt32(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", "AppsUseLightTheme", null));
                    systemUsesLightTheme_value = Convert.ToInt32(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", "SystemUsesLightTheme", null));
                }
                catch (Exception ex)
                {
                    Log.LogWrite(_log, LogType.ERROR, MethodBase.GetCurrentMethod().Name, "Exception:" + ex.ToString());
                }
                Log.LogWrite(_log, LogType.FILE, MethodBase.GetCurrentMethod().Name, "appsUseLightTheme_value:" + appsUseLightTheme_value.ToString());
                Log.LogWrite(_log, LogType.FILE, MethodBase.GetCurrentMethod().Name, "systemUsesLightTheme_value:" + systemUsesLightTheme_value.ToString());
                // IsChecked can only be set on the switch's dispatcher thread. From any other
                // thread, the update is queued with BeginInvoke using the values already read, and
                // this handler returns without waiting.
                if (_radioBtn.Dispatcher.CheckAccess())
                {
                    if (appsUseLightTheme_value == 0 && systemUsesLightTheme_value == 0)
                    {
                        _radioBtn.IsChecked = true;
                        Log.LogWrite(_log, LogType.FILE, MethodBase.GetCurrentMethod().Name, "_radioBtn.IsChecked = true");
                    }
                    else
                    {
                        _radioBtn.IsChecked = false;
                        Log.LogWrite(_log, LogType.FILE, MethodBase.GetCurrentMethod().Name, "_radioBtn.IsChecked = false");
                    }
                }
                else
                {
                    _radioBtn.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (appsUseLightTheme_value == 0 && systemUsesLightTheme_value == 0)
                        {
                            _radioBtn.IsChecked = true;
                            Log.LogWrite(_log, LogType.FILE, MethodBase.GetCurrentMethod().Name, "_radioBtn.IsChecked = true");
                        }
                        else
                        {
                            _radioBtn.IsChecked = false;
                            Log.LogWrite(_log, LogType.FILE, MethodBase.GetCurrentMethod().Name, "_radioBtn.IsChecked = false");
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Log.LogWrite(_log, LogType.ERROR, MethodBase.GetCurrentMethod().Name, "Exception:" + ex.ToString());
            }
        }


        /// <summary>
        /// Raised by the key watcher for any change under the watched Personalize key, not just the
        /// two theme values. It re-reads both values from HKEY_CURRENT_USER and applies the same
        /// both-zero rule to the switch.
        /// </summary>
        public void keychange_RegistryKeyChanged_win32(object sender, RegistryMonitor.RegistryKeyChangedEventArgs e)
        {
            try
            {
                string text = string.Format("RegistryKeyChangeEvent detected at {0} Event data: Hive: {1} KeyPath: {2}",
                DateTime.FromFileTime((long)e.RegistryKeyChangeData.TIME_CREATED).ToString(),
                e.RegistryKeyChangeData.Hive,
                e.RegistryKeyChangeData.KeyPath
                );
                // Defaults of 0 mean a failed read pushes the switch toward checked, matching the
                // behaviour in Initialize.
                int appsUseLightTheme_value = 0;
                int systemUsesLightTheme_value = 0;

                try
                {
                    appsUseLightTheme_value = Convert.ToInt32(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", "AppsUseLightTheme", null));
                    systemUsesLightTheme_value = Convert.ToInt32(Microsoft.Win32.Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize", "SystemUsesLightTheme", null));
                }
                catch (Exception ex)
                {
                    Log.LogWrite(_log, LogType.ERROR, MethodBase.GetCurrentMethod().Name, "Exception:" + ex.ToString());
                }
                Log.LogWrite(_log, LogType.FILE, MethodBase.GetCurrentMethod().Name, "appsUseLightTheme_value:" + appsUseLightTheme_value.ToString());
                Log.LogWrite(_log, LogType.FILE, MethodBase.GetCurrentMethod().Name, "systemUsesLightTheme_value:" + systemUsesLightTheme_value.ToString());
                // Watcher events can arrive on a background thread. In that case the switch update
                // is posted to its dispatcher, and the already-read values are captured in the
                // lambda.
                if (_radioBtn.Dispatcher.CheckAccess())
                {
                    if (appsUseLightTheme_value == 0 && systemUsesLightTheme_value == 0)
                    {
                        _radioBtn.IsChecked = true;
                        Log.LogWrite(_log, LogType.FILE, MethodBase.GetCurrentMethod().Name, "_radioBtn.IsChecked = true");
                    }
                    else
                    {
                        _radioBtn.IsChecked = false;
                        Log.LogWrite(_log, LogType.FILE, MethodBase.GetCurrentMethod().Name, "_radioBtn.IsChecked = false");
                    }
                }
                else
                {
                    _radioBtn.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (appsUseLightTheme_value == 0 && systemUsesLightTheme_value == 0)
                        {
                            _radioBtn.IsChecked = true;
                            Log.LogWrite(_log, LogType.FILE, MethodBase.GetCurrentMethod().Name, "_radioBtn.IsChecked = true");
                        }
                        else
                        {
                            _radioBtn.IsChecked = false;
                            Log.LogWrite(_log, LogType.FILE, MethodBase.GetCurrentMethod().Name, "_radioBtn.IsChecked = false");
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                // Any exception from formatting or dispatching is written to the console and the
                // log, and the switch keeps its previous state.
                Console.WriteLine(ex.ToString());
                Log.LogWrite(_log, LogType.ERROR, MethodBase.GetCurrentMethod().Name, "Exception:" + ex.ToString());
            }
        }
        #endregion
    }
}
