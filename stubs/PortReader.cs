// Part of the serial-monitor stand-ins (AxCommMonitorX11, hhdspmcLib): reads the data that a
// program writes to a port. Here a port is a file path: a FIFO, a pty or a serial device.
using System;
using System.IO;
using System.Threading;

namespace Stubs
{
    /// <summary>
    /// Reads one port on a background thread and hands on each chunk read, until stopped.
    /// A FIFO is opened again each time its writer closes it.
    /// </summary>
    internal class PortReader
    {
        volatile bool stopped;

        public PortReader(string port, Action<string, byte[]> received)
        {
            new Thread(() =>
            {
                byte[] buffer = new byte[4096];
                try
                {
                    while (!stopped)
                    {
                        using (FileStream stream = new FileStream(port, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            int count;
                            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0 && !stopped)
                            {
                                byte[] data = new byte[count];
                                Array.Copy(buffer, data, count);
                                received(port, data);
                            }
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Nothing read after this is handed on.
        /// </summary>
        public void Stop()
        {
            stopped = true;
        }
    }
}
