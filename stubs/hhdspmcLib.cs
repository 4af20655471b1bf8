// Stand-in for hhdspmcLib, the COM library of a serial-port monitor. Its licence always refuses.
// A connected device is read as a file path, as the AxCommMonitorX11 stand-in reads a port.
using System;
using System.IO.Ports;
using System.Linq;
using Stubs;

namespace hhdspmcLib
{
    public interface SerialMonitor
    {
        void InstallLicenseInMemory(byte[] license);

        Device[] Devices { get; }

        Monitoring Connect(Device device);
    }

    public class SerialMonitorClass : SerialMonitor
    {
        /// <summary>
        /// No licence is valid for this stand-in.
        /// </summary>
        public void InstallLicenseInMemory(byte[] license)
        {
            throw new UnauthorizedAccessException("The serial monitor licence is refused.");
        }

        /// <summary>
        /// The serial ports of this machine.
        /// </summary>
        public Device[] Devices
        {
            get { return SerialPort.GetPortNames().Select(name => new Device { Name = name }).ToArray(); }
        }

        public Monitoring Connect(Device device)
        {
            return new Monitoring(device.Name);
        }
    }

    public class Device
    {
        public string Name { get; set; }
    }

    public delegate void MonitoringWriteHandler(DateTime time, Array data);

    public class Monitoring
    {
        readonly PortReader reader;

        /// <summary>
        /// The bytes a program wrote to the device.
        /// </summary>
        public event MonitoringWriteHandler OnWrite;

        internal Monitoring(string port)
        {
            reader = new PortReader(port, (name, data) =>
            {
                if (OnWrite != null)
                    OnWrite(DateTime.Now, data);
            });
        }

        public void Disconnect()
        {
            reader.Stop();
        }
    }
}
