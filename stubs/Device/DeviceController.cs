// Stand-in for the recorder device layer (attached recorders, their storage, their settings and
// exclusive access to them).
// A recorder is a folder on disk holding the recorder's folders. The attached recorders are the
// root folders given to DeviceController.Attach (until DeviceController.Detach), e.g.
//     DeviceController.Attach("/tmp/rec1");
//     DeviceController.Attach("/tmp/rec1", new DictationSetting { downloadFileSetting = DownloadSetting.COMPLETED });
// A recorder's drive (its volume name) is the first two characters of its root folder, upper case.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DSS.DeviceInformationLib;

namespace DSS.DeviceOperation
{
    /// <summary>The attached recorders.</summary>
    public sealed class DeviceController
    {
        private static readonly DeviceController instance = new DeviceController();
        private static readonly List<Device> devices = new List<Device>();

        private DeviceController()
        {
        }

        /// <summary>Attaches the recorder whose root folder is given; it reports no dictation settings.</summary>
        public static Device Attach(string rootFolder)
        {
            return Attach(rootFolder, null);
        }

        /// <summary>Attaches the recorder whose root folder is given; setting is what it reports.</summary>
        internal static Device Attach(string rootFolder, DictationSetting setting)
        {
            Device device = new Device(rootFolder, setting);
            lock (devices)
            {
                devices.Add(device);
            }
            return device;
        }

        /// <summary>Detaches the recorder of a root folder.</summary>
        public static void Detach(string rootFolder)
        {
            lock (devices)
            {
                devices.RemoveAll(d => d.storageDev.RootFolder == rootFolder);
            }
        }

        /// <summary>The controller.</summary>
        public static DeviceController GetInstance()
        {
            return instance;
        }

        /// <summary>The recorders attached now.</summary>
        public void GetDeviceList(ref Device[] deviceList)
        {
            lock (devices)
            {
                deviceList = devices.ToArray();
            }
        }

        internal static bool IsAttached(StorageDevice storage)
        {
            lock (devices)
            {
                return devices.Exists(d => d.storageDev == storage);
            }
        }
    }

    /// <summary>Object of a recorder that a critical section guards.</summary>
    public enum DeviceObjectKind
    {
        /// <summary>The recorder's storage.</summary>
        StorageDevice,
    }

    /// <summary>An attached recorder.</summary>
    public sealed class Device
    {
        /// <summary>The recorder's storage.</summary>
        public readonly StorageDevice storageDev;

        internal Device(string rootFolder, DictationSetting setting)
        {
            this.storageDev = new StorageDevice(rootFolder, setting);
        }
    }

    /// <summary>Storage of a recorder: its root folder.</summary>
    public sealed class StorageDevice
    {
        /// <summary>The recorder's system.</summary>
        public readonly OdiDevice odiDev;

        internal StorageDevice(string rootFolder, DictationSetting setting)
        {
            this.RootFolder = rootFolder;
            this.odiDev = new OdiDevice(setting);
        }

        /// <summary>Root folder of the recorder, holding its folders.</summary>
        public string RootFolder { get; private set; }

        /// <summary>Last download progress told to the recorder (100: download finished); -1 before any.</summary>
        public int DownloadProgress { get; private set; } = -1;

        /// <summary>Volume names of the recorder: its drive.</summary>
        public void GetVolumeName(ref string[] names)
        {
            names = new string[] { this.RootFolder.Substring(0, 2).ToUpper() };
        }

        /// <summary>Tells the recorder how far the download has gone, in percent.</summary>
        public void SetDownloadProgress(int progress)
        {
            this.DownloadProgress = progress;
        }
    }

    /// <summary>System part of a recorder.</summary>
    public sealed class OdiDevice
    {
        /// <summary>System information.</summary>
        public readonly OdiSystemInfo systemInfo;

        internal OdiDevice(DictationSetting setting)
        {
            this.systemInfo = new OdiSystemInfo(setting);
        }
    }

    /// <summary>System information of a recorder.</summary>
    public sealed class OdiSystemInfo
    {
        /// <summary>Settings part of the system information.</summary>
        public readonly OdiSystem3Info system3Info;

        internal OdiSystemInfo(DictationSetting setting)
        {
            this.system3Info = new OdiSystem3Info(setting);
        }
    }

    /// <summary>Settings part of a recorder's system information.</summary>
    public sealed class OdiSystem3Info
    {
        private readonly DictationSetting setting;

        internal OdiSystem3Info(DictationSetting setting)
        {
            this.setting = setting;
        }

        /// <summary>The recorder's dictation settings (null when it reports none).</summary>
        internal void GetDictationSetting(ref DictationSetting dictationSetting)
        {
            dictationSetting = this.setting;
        }
    }

    /// <summary>
    /// Exclusive access to a recorder's storage for the life of the object. Enabled only when the
    /// recorder is still attached and its root folder exists.
    /// </summary>
    public sealed class AutoCriticalSection : IDisposable
    {
        private readonly StorageDevice storage;
        private bool entered;

        /// <summary>Takes the object of the device named by kind.</summary>
        public AutoCriticalSection(Device device, DeviceObjectKind kind)
            : this(device == null ? null : device.storageDev)
        {
        }

        /// <summary>Takes the storage of a recorder.</summary>
        public AutoCriticalSection(StorageDevice storage)
        {
            this.storage = storage;
            if (storage != null && DeviceController.IsAttached(storage))
            {
                Monitor.Enter(storage);
                this.entered = true;
            }
        }

        /// <summary>True when the recorder was taken and is still there.</summary>
        public bool IsEnable()
        {
            return this.entered && Directory.Exists(this.storage.RootFolder);
        }

        /// <summary>Releases the recorder.</summary>
        public void Dispose()
        {
            if (this.entered)
            {
                this.entered = false;
                Monitor.Exit(this.storage);
            }
        }
    }
}
