// Stand-in for the OpenNETCF device library of the .NET Compact Framework, which is not served
// here: only the members the program uses, with the values read from this machine.
using System;
using System.IO;

namespace OpenNETCF
{
    public static class Environment2
    {
        public static string MachineName { get { return System.Environment.MachineName; } }
    }
}

namespace OpenNETCF.Windows.Forms
{
    public class Button2 : System.Windows.Forms.Button { }

    public class GroupBox : System.Windows.Forms.GroupBox { }
}

namespace OpenNETCF.WindowsCE
{
    public static class MemoryManagement
    {
        public static long AvailablePhysicalMemory { get { return meminfo("MemAvailable"); } }

        // What may still be committed: the commit limit less what is committed now.
        public static long AvailableVirtualMemory { get { return meminfo("CommitLimit") - meminfo("Committed_AS"); } }

        // A value of /proc/meminfo in bytes ("MemAvailable:   123456 kB").
        private static long meminfo(string key)
        {
            foreach (string line in File.ReadAllLines("/proc/meminfo"))
            {
                string[] ss = line.Split(new char[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (ss[0] == key) return Convert.ToInt64(ss[1]) * 1024;
            }
            return 0;
        }
    }

    // The device: a plain stand-in that gives this machine's id.
    public static class DeviceManagement
    {
        public static string GetDeviceID()
        {
            return File.ReadAllText("/etc/machine-id").Trim();
        }
    }
}
