using System;

namespace DORVIREN.MINDASuite.Core.Services
{
    /// <summary>
    /// A service that fires events to let any listeners know an upload was started, successful or fail.
    /// </summary>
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
