/*
 * Contract for uploading items of type T that can be started, suspended, resumed or moved to the
 * next item. It raises events for each item and reports a count when uploads complete.
 */
using System;

namespace DORVIREN.MINDASuite.Core.Services
{
    public interface IUploadService<T>
    {
        event Action<T> UploadStart;
        event Action<T, string> UploadFail;
        event Action<T> UploadSuccess;
        event Action<int> UploadsCompleted;

        void Start();
        void Suspend();
        void Resume();
        void ForceNext();
    }
}
