// Stand-in for OpenHardwareMonitorLib, which no registry serves here, written from the window's
// calls alone. On Windows it measures for real, from kernel32: the CPU load as the share of CPU
// time that was not idle since the previous Update (GetSystemTimes), and the RAM load as the share
// of physical memory in use (GlobalMemoryStatusEx). It does not measure the GPU: that load comes
// from the vendor's driver, a device that is not rebuilt here, so the GPU item's Load stays null.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace OpenHardwareMonitor.Hardware
{
    public enum HardwareType { CPU, GpuNvidia, GpuAti, RAM }

    public enum SensorType { Load }

    public class Sensor
    {
        public SensorType SensorType { get; } = SensorType.Load;
        public float? Value { get; internal set; }
    }

    public class HardwareItem
    {
        internal HardwareItem(HardwareType hardwareType)
        {
            HardwareType = hardwareType;
        }

        public HardwareType HardwareType { get; }
        public Sensor[] Sensors { get; } = { new Sensor() };

        // A plain item, as the GPU is here, has nothing to measure and leaves its Load null.
        public virtual void Update()
        {
        }
    }

    public class Computer
    {
        public bool CPUEnabled { get; set; }
        public bool GPUEnabled { get; set; }
        public bool RAMEnabled { get; set; }
        public List<HardwareItem> Hardware { get; } = new List<HardwareItem>();

        public void Open()
        {
            if (CPUEnabled) Hardware.Add(new CpuItem());
            if (GPUEnabled) Hardware.Add(new HardwareItem(HardwareType.GpuNvidia));
            if (RAMEnabled) Hardware.Add(new RamItem());
        }

        // Nothing is held open here beyond the items, so closing releases them.
        public void Close()
        {
            Hardware.Clear();
        }
    }

    internal class CpuItem : HardwareItem
    {
        private ulong _idleTime;
        private ulong _totalTime;

        // The first Update measures from here, that is from Open.
        public CpuItem() : base(HardwareType.CPU)
        {
            ReadTimes(out _idleTime, out _totalTime);
        }

        public override void Update()
        {
            ReadTimes(out ulong idleTime, out ulong totalTime);
            // With no time passed since the previous Update the previous Value stays.
            if (totalTime == _totalTime)
                return;
            Sensors[0].Value = 100f * (1f - (float)(idleTime - _idleTime) / (totalTime - _totalTime));
            _idleTime = idleTime;
            _totalTime = totalTime;
        }

        // Kernel time includes idle time, so kernel plus user is all CPU time.
        private static void ReadTimes(out ulong idleTime, out ulong totalTime)
        {
            GetSystemTimes(out idleTime, out ulong kernelTime, out ulong userTime);
            totalTime = kernelTime + userTime;
        }

        [DllImport("kernel32.dll")]
        private static extern bool GetSystemTimes(out ulong idleTime, out ulong kernelTime, out ulong userTime);
    }

    internal class RamItem : HardwareItem
    {
        public RamItem() : base(HardwareType.RAM)
        {
        }

        public override void Update()
        {
            var status = new MemoryStatus { Length = (uint)Marshal.SizeOf<MemoryStatus>() };
            if (GlobalMemoryStatusEx(ref status))
                Sensors[0].Value = 100f * (status.TotalPhys - status.AvailPhys) / status.TotalPhys;
        }

        // MEMORYSTATUSEX is 64 bytes; only the fields read here are named.
        [StructLayout(LayoutKind.Sequential, Size = 64)]
        private struct MemoryStatus
        {
            public uint Length;
            public uint MemoryLoad;
            public ulong TotalPhys;
            public ulong AvailPhys;
        }

        [DllImport("kernel32.dll")]
        private static extern bool GlobalMemoryStatusEx(ref MemoryStatus status);
    }
}
