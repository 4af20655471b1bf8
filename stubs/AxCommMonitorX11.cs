// Stand-in for AxCommMonitorX11, the Windows Forms wrapper of the ActiveX control that monitors
// the data programs write to serial ports. Each monitored port is read as a file path.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Stubs;

namespace AxCommMonitorX11
{
    public delegate void ICommMonitorXEvents_OnMonitorEventHandler(object sender, ICommMonitorXEvents_OnMonitorEvent e);

    public class ICommMonitorXEvents_OnMonitorEvent
    {
        public string sPortName;
        /// <summary>4: data written to the port.</summary>
        public int dwCtrlCode;
        public object vtData;
        public int dwSize;
    }

    public class AxCCommMonitorX : Control, ISupportInitialize
    {
        readonly List<PortReader> readers = new List<PortReader>();

        public event ICommMonitorXEvents_OnMonitorEventHandler OnMonitor;

        /// <summary>-252: mon is empty; -253: a port does not exist.</summary>
        public int LastError { get; private set; }

        public void BeginInit() { }

        public void EndInit() { }

        /// <summary>
        /// Monitors the ';'-separated ports, in place of any monitored before.
        /// </summary>
        public bool StartMonitor(string mon, string ports, bool flag)
        {
            string[] paths = ports.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            LastError = string.IsNullOrEmpty(mon) ? -252 : paths.Length == 0 || !paths.All(File.Exists) ? -253 : 0;
            if (LastError != 0)
                return false;
            StopMonitor();
            foreach (string path in paths)
            {
                readers.Add(new PortReader(path, (port, data) =>
                {
                    if (OnMonitor != null)
                        OnMonitor(this, new ICommMonitorXEvents_OnMonitorEvent { sPortName = port, dwCtrlCode = 4, vtData = data, dwSize = data.Length });
                }));
            }
            return true;
        }

        public void StopMonitor()
        {
            readers.ForEach(reader => reader.Stop());
            readers.Clear();
        }
    }
}
