/*
 * Holds an exclusive Monitor lock on a caller-supplied object for the lifetime of a
 * QueryServiceLocker, so code in a using block is serialized with other holders of the same
 * object.
 */
using System;
using System.Net.Http;
using System.Threading;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.WebService;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Infrastructure;
using System.Net.Sockets;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services
{
    public class QueryServiceLocker : IDisposable
    {
        private object _lock;

        public QueryServiceLocker(object lockObject, string tag = "")
        {
            _lock = lockObject;
            // Blocks until the lock is free.
            Monitor.Enter(_lock);
        }

        public void Dispose()
        {
            // Must run once, on the thread that created the locker; otherwise Monitor.Exit throws
            // SynchronizationLockException.
            Monitor.Exit(_lock);
        }
    }
}
