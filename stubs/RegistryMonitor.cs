// Stand-in for RegistryMonitor, a WMI registry watcher (can't be had): watches WMI's RegistryKeyChangeEvent and
// RegistryValueChangeEvent through System.Management and raises an event with the data of each one that arrives.
using System;
using System.Collections.Generic;
using System.Management;

namespace RegistryMonitor
{
    public class RegistryKeyChange
    {
        private readonly ManagementEventWatcher _watcher;

        public event EventHandler<RegistryKeyChangedEventArgs> RegistryKeyChanged;

        public RegistryKeyChange(string hive, List<string> keyPaths)
        {
            _watcher = Watcher("RegistryKeyChangeEvent", "Hive='" + hive + "' AND " + AnyOf("KeyPath", keyPaths));
            _watcher.EventArrived += (sender, e) =>
            {
                if (RegistryKeyChanged != null)
                {
                    RegistryKeyChanged(this, new RegistryKeyChangedEventArgs(new RegistryKeyChangeData(e.NewEvent)));
                }
            };
        }

        public void Start()
        {
            _watcher.Start();
        }

        public void Stop()
        {
            _watcher.Stop();
        }

        // WMI's registry events live in root\default.
        internal static ManagementEventWatcher Watcher(string eventClass, string condition)
        {
            WqlEventQuery query = new WqlEventQuery("SELECT * FROM " + eventClass + " WHERE " + condition);
            return new ManagementEventWatcher(new ManagementScope(@"\\.\root\default"), query);
        }

        // The values go into WQL string literals as they are: the callers' key paths have their backslashes doubled already.
        internal static string AnyOf(string property, List<string> values)
        {
            List<string> matches = new List<string>();
            foreach (string value in values)
            {
                matches.Add(property + "='" + value + "'");
            }
            return "(" + string.Join(" OR ", matches) + ")";
        }
    }

    public class RegistryValueChange
    {
        private readonly ManagementEventWatcher _watcher;

        public event EventHandler<RegistryValueChangedEventArgs> RegistryValueChanged;

        public RegistryValueChange(string hive, string keyPath, List<string> valueNames)
        {
            _watcher = RegistryKeyChange.Watcher("RegistryValueChangeEvent", "Hive='" + hive + "' AND KeyPath='" + keyPath + "' AND " + RegistryKeyChange.AnyOf("ValueName", valueNames));
            _watcher.EventArrived += (sender, e) =>
            {
                if (RegistryValueChanged != null)
                {
                    RegistryValueChanged(this, new RegistryValueChangedEventArgs(new RegistryValueChangeData(e.NewEvent)));
                }
            };
        }

        public void Start()
        {
            _watcher.Start();
        }
    }

    public class RegistryKeyChangeData
    {
        public RegistryKeyChangeData(ManagementBaseObject wmiEvent)
        {
            Hive = (string)wmiEvent["Hive"];
            KeyPath = (string)wmiEvent["KeyPath"];
            TIME_CREATED = (ulong)wmiEvent["TIME_CREATED"];
        }

        public string Hive { get; private set; }
        public string KeyPath { get; private set; }
        public ulong TIME_CREATED { get; private set; }
    }

    public class RegistryValueChangeData : RegistryKeyChangeData
    {
        public RegistryValueChangeData(ManagementBaseObject wmiEvent) : base(wmiEvent)
        {
            ValueName = (string)wmiEvent["ValueName"];
        }

        public string ValueName { get; private set; }
    }

    public class RegistryKeyChangedEventArgs : EventArgs
    {
        public RegistryKeyChangedEventArgs(RegistryKeyChangeData data)
        {
            RegistryKeyChangeData = data;
        }

        public RegistryKeyChangeData RegistryKeyChangeData { get; private set; }
    }

    public class RegistryValueChangedEventArgs : EventArgs
    {
        public RegistryValueChangedEventArgs(RegistryValueChangeData data)
        {
            RegistryValueChangeData = data;
        }

        public RegistryValueChangeData RegistryValueChangeData { get; private set; }
    }
}
