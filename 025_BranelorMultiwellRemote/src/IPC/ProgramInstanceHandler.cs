using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Branelor.Tools;
using GalmeNex;
using Newtonsoft.Json;

namespace Branelor.Multiwell.Remote.IPC
{
    /// <summary>
    /// Lets up to maxInstanceCount running instances of the program share one table of slots, one
    /// per instance: which headstage each uses and its plate ID. The table is a file in the temp
    /// folder, locked while it is read or written; a slot whose process has ended counts as free.
    /// Device changes made by the other instances are reported by the poll timer, never an
    /// instance's own (it can come while the program still starts, before its handler is ready).
    /// </summary>
    public class ProgramInstanceHandler
    {
        public readonly int maxInstanceCount;

        private readonly string fileName;
        private readonly object sync = new object();
        private Timer pollTimer;
        private SharedMemoryInfo[] lastInfos;

        /// <summary>A slot as it stands in the file; ProcessId 0 marks a free slot.</summary>
        private class Slot
        {
            /// <summary>
            /// Empty strings and -1 are the defaults, so a written table holds no nulls.
            /// </summary>
            public int ProcessId;
            public string Serial = string.Empty;
            public bool IsSysavik;
            public string ScuSerial = string.Empty;
            public string SysavikSerial = string.Empty;
            public int ConnectorIndex = -1;
            public bool Enabled = true;
            public string PlateId = string.Empty;
        }

        public int InstanceHandlerInstanceIndex { get; private set; } = -1;

        public event EventHandler<SharedMemoryEventArgs> EvtDeviceChanged;
        public event EventHandler<SharedMemoryEventArgs> EvtPlateIdChanged;

        public ProgramInstanceHandler(int maxInstanceCount, string productName)
        {
            this.maxInstanceCount = maxInstanceCount;
            // Every instance of the same product in the same temp folder shares this file.
            fileName = Path.Combine(Path.GetTempPath(), productName + ".instances");
        }

        public ResultTuple InitInstanceIndex(ref int instanceIndex)
        {
            int index = -1;
            Access(infos =>
            {
                // The first slot without a running process is taken; the loop stops there.
                for (int i = 0; i < infos.Length && index < 0; i++)
                {
                    if (!IsRunning(infos[i].ProcessId))
                    {
                        // A fresh slot drops the headstage and plate ID left by an ended instance.
                        infos[i] = new Slot { ProcessId = Process.GetCurrentProcess().Id };
                        index = i;
                    }
                }
                // The table is written back only when a slot was taken.
                return index >= 0;
            });

            // All slots are held by running processes.
            if (index < 0)
                return ResultTuple.CreateFailTuple($"At most {maxInstanceCount} instances can run at the same time.");

            instanceIndex = index;
            InstanceHandlerInstanceIndex = index;
            // The baseline is taken before the timer starts, so the first poll compares against
            // the state at start.
            lastInfos = GetSharedMemoryInfos();
            // The first poll comes after 500 ms, then every 500 ms on a thread-pool thread.
            pollTimer = new Timer(_ => Poll(), null, 500, 500);
            return ResultTuple.CreateOkTuple();
        }

        public SharedMemoryInfo[] GetSharedMemoryInfos()
        {
            SharedMemoryInfo[] result = null;
            Access(slots =>
            {
                result = slots.Select(s => new SharedMemoryInfo
                {
                    HeadstageInfo = s.IsSysavik
                        ? new InfoHeadstage(s.Serial, s.ScuSerial, s.SysavikSerial, s.ConnectorIndex) { Enabled = s.Enabled }
                        : new InfoHeadstage(s.Serial) { Enabled = s.Enabled },
                    PlateId = s.PlateId
                }).ToArray();
                // Read only; the file is not rewritten.
                return false;
            });
            return result;
        }

        public void NotifyDeviceEnabledChange(int instanceIndex, InfoHeadstage headstage, bool enabled)
        {
            Access(slots =>
            {
                // The index must lie in 0..maxInstanceCount-1. Null serials are stored as empty
                // strings.
                var slot = slots[instanceIndex];
                slot.Serial = headstage.Serial ?? string.Empty;
                slot.IsSysavik = headstage.IsSysavik;
                slot.ScuSerial = headstage.ScuSerial ?? string.Empty;
                slot.SysavikSerial = headstage.SysavikSerial ?? string.Empty;
                slot.ConnectorIndex = headstage.SysavikHeadstageConnectorIndex;
                slot.Enabled = enabled;
                return true;
            });
        }

        public void CloseDownInstance(int instanceIndex)
        {
            // The timer is stopped before the slot is freed; ProcessId 0 marks the slot free for
            // the next instance.
            pollTimer?.Dispose();
            pollTimer = null;
            Access(slots => { slots[instanceIndex] = new Slot(); return true; });
        }

        private void Poll()
        {
            SharedMemoryInfo[] current = GetSharedMemoryInfos();
            SharedMemoryInfo[] previous;
            lock (sync)
            {
                previous = lastInfos;
                lastInfos = current;
            }
            if (previous == null)
                return;

            int own = InstanceHandlerInstanceIndex;
            // Slots are compared pairwise, skipping the own index; a change in either the
            // headstage or its Enabled flag counts.
            bool deviceChanged = current.Zip(previous, (c, p) =>
                !c.HeadstageInfo.Equals(p.HeadstageInfo) || c.HeadstageInfo.Enabled != p.HeadstageInfo.Enabled).Where((x, i) => i != own).Any(x => x);
            if (deviceChanged)
                EvtDeviceChanged?.Invoke(this, new SharedMemoryEventArgs(current));

            // Only the own slot's plate ID is watched.
            if (own >= 0 && current[own].PlateId != previous[own].PlateId)
                EvtPlateIdChanged?.Invoke(this, new SharedMemoryEventArgs(current));
        }

        /// <summary>
        /// Reads the table under the file lock, hands it to the action and writes it back when the
        /// action returns true.
        /// </summary>
        private void Access(Func<Slot[], bool> action)
        {
            // The monitor serializes threads of this process; the file lock serializes processes.
            lock (sync)
            {
                using (var stream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    LockFile(stream);
                    try
                    {
                        var text = new StreamReader(stream).ReadToEnd();
                        // An empty file or a JSON null gives an empty table.
                        var slots = (string.IsNullOrEmpty(text) ? null : JsonConvert.DeserializeObject<Slot[]>(text))
                                    ?? new Slot[0];
                        // The table is padded or cut to maxInstanceCount: 2 stored slots with a
                        // maximum of 4 keep both and add 2 free ones.
                        if (slots.Length != maxInstanceCount)
                            slots = Enumerable.Range(0, maxInstanceCount).Select(i => i < slots.Length ? slots[i] : new Slot()).ToArray();

                        if (action(slots))
                        {
                            // Written without a byte-order mark.
                            var bytes = new System.Text.UTF8Encoding(false).GetBytes(JsonConvert.SerializeObject(slots));
                            // The file is truncated first so a shorter table leaves no old tail,
                            // and rewound because the read left the position at the end.
                            stream.SetLength(0);
                            stream.Position = 0;
                            stream.Write(bytes, 0, bytes.Length);
                            stream.Flush();
                        }
                    }
                    finally
                    {
                        // Released in finally, so a throwing action does not leave the byte
                        // locked.
                        stream.Unlock(0, 1);
                    }
                }
            }
        }

        private static void LockFile(FileStream stream)
        {
            // Waits without a time limit, retrying every 10 ms while another process holds the
            // byte.
            while (true)
            {
                try
                {
                    stream.Lock(0, 1);
                    return;
                }
                catch (IOException)
                {
                    Thread.Sleep(10);
                }
            }
        }

        private static bool IsRunning(int processId)
        {
            if (processId == 0)
                return false;
            try
            {
                return !Process.GetProcessById(processId).HasExited;
            }
            catch (ArgumentException)
            {
                // GetProcessById throws ArgumentException when no process has this ID.
                return false;
            }
        }
    }
}
