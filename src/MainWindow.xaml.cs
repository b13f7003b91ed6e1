/*
 * Shows live CPU, GPU and RAM load and network throughput in a window, refreshed by a one-second
 * dispatcher timer. The constructor opens the hardware monitor, builds a three-series plot and
 * records network byte baselines before starting the timer. On each tick the hardware getters
 * update their text fields and append points, and GetNetworkStats turns the change in byte
 * counters since the last tick into per-second rates. The plot keeps a sliding window of 15 points
 * by dropping the oldest point and shifting the x axis once more than 15 have been added.
 */
using OpenHardwareMonitor.Hardware;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Net.NetworkInformation;


namespace HardwareMonitor2
{
    public partial class MainWindow : Window
    {
        private Computer _computer;
        private DispatcherTimer _updateTimer;
        private PlotModel _plotModel;
        private LineSeries _cpuSeries;
        private LineSeries _gpuSeries;
        private LineSeries _ramSeries;
        /// <summary>
        /// Used as the x coordinate of each new point and decides when the plot starts scrolling.
        /// </summary>
        private int _dataPointCount = 0;
        /// <summary>
        /// Cumulative byte counts per interface id from the previous read, used as baselines for
        /// the next delta.
        /// </summary>
        private Dictionary<string, long> _previousBytesReceived;
        private Dictionary<string, long> _previousBytesSent;
		
		
        private void InitializeNetworkStats()
        {
            _previousBytesReceived = new Dictionary<string, long>();
            _previousBytesSent = new Dictionary<string, long>();

            // Interfaces that appear only after this point have no baseline and are ignored by
            // GetNetworkStats.
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                var ipStats = networkInterface.GetIPStatistics();
                _previousBytesReceived[networkInterface.Id] = ipStats.BytesReceived;
                _previousBytesSent[networkInterface.Id] = ipStats.BytesSent;
            }
        }

        /// <summary>
        /// Returns bytes moved across all known interfaces since the last call; with the one-second
        /// timer this is read as a per-second rate. Each call replaces the baselines, so calling it
        /// twice in one tick would make the second result near zero.
        /// </summary>
        private (long receivedBytesPerSec, long sentBytesPerSec) GetNetworkStats()
        {
            long deltaBytesReceivedTotal = 0;
            long deltaBytesSentTotal = 0;

            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                var ipStats = networkInterface.GetIPStatistics();
                // Only interfaces recorded at startup are counted, and no new entries are added
                // here.
                if (_previousBytesReceived.ContainsKey(networkInterface.Id))
                {
                    long deltaBytesReceived = ipStats.BytesReceived - _previousBytesReceived[networkInterface.Id];
                    long deltaBytesSent = ipStats.BytesSent - _previousBytesSent[networkInterface.Id];

                    deltaBytesReceivedTotal += deltaBytesReceived;
                    deltaBytesSentTotal += deltaBytesSent;

                    _previousBytesReceived[networkInterface.Id] = ipStats.BytesReceived;
                    _previousBytesSent[networkInterface.Id] = ipStats.BytesSent;
                }
            }

            return (deltaBytesReceivedTotal, deltaBytesSentTotal);
        }

        public MainWindow()
        {
            InitializeComponent();

            _computer = new Computer
            {
                CPUEnabled = true,
                GPUEnabled = true,
                RAMEnabled = true
            };

            // The hardware list is enumerated by the getters only after Open.
            _computer.Open();

            _plotModel = new PlotModel();

            _cpuSeries = new LineSeries { Color = OxyColors.LightPink };
            _gpuSeries = new LineSeries { Color = OxyColors.LightGreen };
            _ramSeries = new LineSeries { Color = OxyColors.LightBlue };

            _plotModel.Series.Add(_cpuSeries);
            _plotModel.Series.Add(_gpuSeries);
            _plotModel.Series.Add(_ramSeries);

            // The x axis spans 15 ticks at first and is shifted by UpdateTimer_Tick once more
            // points exist.
            _plotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, Minimum = 0, Maximum = 15 });
            _plotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Minimum = 0, Maximum = 100 });

            plotView.Model = _plotModel;
            // Baselines must exist before the first tick, because GetNetworkStats reads the
            // dictionaries, which are null until this runs.
            InitializeNetworkStats();
            _updateTimer = new DispatcherTimer();
            _updateTimer.Interval = TimeSpan.FromSeconds(1);
            _updateTimer.Tick += UpdateTimer_Tick;
            _updateTimer.Start();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Stops the readings and releases the hardware monitor with the window.
            _updateTimer.Stop();
            _computer.Close();
            base.OnClosed(e);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is called only while the left button is down.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            CpuUsageText.Text = $"CPU Usage: {GetCPUUsage()}%";
            GpuUsageText.Text = $"GPU Usage: {GetGPUUsage()}%";
            RamUsageText.Text = $"RAM Usage: {GetRAMUsage()}%";
			
            var (receivedBytes, sentBytes) = GetNetworkStats();
    
            // Update received text
            if (receivedBytes < 1024)
            {
                // Rates are shown in bytes, KiB or MiB using integer division, which truncates;
                // for example 1536 bytes shows as 1 kB/s and 1048575 as 1023 kB/s.
                NetworkReceivedText.Text = $"Received: {receivedBytes} B/s";
            }
            else if (receivedBytes >= 1024 && receivedBytes < 1048576)
            {
                NetworkReceivedText.Text = $"Received: {receivedBytes / 1024} kB/s";
            }
            else
            {
                NetworkReceivedText.Text = $"Received: {receivedBytes / 1048576} MB/s";
            }

            // Update sent text
            if (sentBytes < 1024)
            {
                NetworkSentText.Text = $"Sent: {sentBytes} B/s";
            }
            else if (sentBytes >= 1024 && sentBytes < 1048576)
            {
                NetworkSentText.Text = $"Sent: {sentBytes / 1024} kB/s";
            }
            else
            {
                NetworkSentText.Text = $"Sent: {sentBytes / 1048576} MB/s";
            }

            // Debug output
            Console.WriteLine($"Network Received Bytes: {receivedBytes}");
            Console.WriteLine($"Network Sent Bytes: {sentBytes}");

            // The getters are called again for the plot, so each plotted point comes from a fresh
            // hardware read and can differ from the text shown.
            _dataPointCount++;
            _cpuSeries.Points.Add(new DataPoint(_dataPointCount, GetCPUUsage()));
            _gpuSeries.Points.Add(new DataPoint(_dataPointCount, GetGPUUsage()));
            _ramSeries.Points.Add(new DataPoint(_dataPointCount, GetRAMUsage()));

            // On tick 16 the series hold x 1 to 16, the first removal leaves 2 to 16, and the axis
            // moves from 0 to 15 to 1 to 16, keeping 15 points in view.
            if (_dataPointCount > 15)
            {
                _cpuSeries.Points.RemoveAt(0);
                _gpuSeries.Points.RemoveAt(0);
                _ramSeries.Points.RemoveAt(0);
                _plotModel.Axes[0].Minimum += 1;
                _plotModel.Axes[0].Maximum += 1;
            }

            // Passing true makes OxyPlot refresh its data from the changed point lists before
            // redrawing.
            _plotModel.InvalidatePlot(true);
        }

        private float GetCPUUsage()
        {
            float value = 0;
            foreach (var hardwareItem in _computer.Hardware)
            {
                if (hardwareItem.HardwareType == HardwareType.CPU)
                {
                    hardwareItem.Update();
                    // The loop does not stop, so the last Load sensor of the last CPU item sets
                    // the result; with no Load sensor it stays 0.
                    foreach (var sensor in hardwareItem.Sensors)
                    {
                        if (sensor.SensorType == SensorType.Load)
                            value = sensor.Value ?? 0;
                    }
                }
            }
            return (float)Math.Round(value, 3);
        }

        private float GetGPUUsage()
        {
            float value = 0;
            // With more than one GPU, each one overwrites the value, so the last GPU item in the
            // list wins.
            foreach (var hardwareItem in _computer.Hardware)
            {
                if (hardwareItem.HardwareType == HardwareType.GpuNvidia ||
                    hardwareItem.HardwareType == HardwareType.GpuAti)
                {
                    hardwareItem.Update();
                    // The first Load sensor is the GPU core's; those after it are the memory
                    // controller, video engine and memory loads.
                    foreach (var sensor in hardwareItem.Sensors)
                    {
                        if (sensor.SensorType == SensorType.Load)
                        {
                            value = sensor.Value ?? 0;
                            break;
                        }
                    }
                }
            }
            return (float)Math.Round(value, 3);
        }

        private float GetRAMUsage()
        {
            // Only the first RAM item and its first Load sensor are read; a missing item or
            // sensor, or a null value, gives 0.
            var ramHardware = _computer.Hardware.FirstOrDefault(h => h.HardwareType == HardwareType.RAM);
            if (ramHardware != null)
            {
                ramHardware.Update();
                var loadSensor = ramHardware.Sensors.FirstOrDefault(s => s.SensorType == SensorType.Load);
                return (float)Math.Round(loadSensor?.Value ?? 0, 3);
            }
            return 0;
        }
    }
}
