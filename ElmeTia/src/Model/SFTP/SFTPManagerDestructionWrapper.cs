using System;
using System.Collections.Generic;

namespace ElmeTia.Model.SFTP
{
    /// <summary>
    /// Creates SFTP managers through the factory and destroys every one of them on Dispose.
    /// </summary>
    public class SFTPManagerDestructionWrapper : IDisposable
    {
        protected readonly ISFTPManagerFactory factory;
        private readonly List<IPersistentSFTPManager> managers = new List<IPersistentSFTPManager>();

        public SFTPManagerDestructionWrapper(ISFTPManagerFactory factory)
        {
            this.factory = factory;
        }

        public IPersistentSFTPManager CreateManager(DeviceModel device)
        {
            var manager = CreateManagerInternal(device);
            managers.Add(manager);
            return manager;
        }

        protected virtual IPersistentSFTPManager CreateManagerInternal(DeviceModel device)
        {
            return factory.CreateManager(device);
        }

        public void Dispose()
        {
            foreach (var manager in managers)
            {
                factory.Destroy(manager);
            }
            managers.Clear();
        }
    }
}
