/*
 * Contract for a refresh process that can be started, suspended and resumed, with start and
 * success events and a failure event carrying a message.
 */
using System;

namespace DORVIREN.MINDASuite.Core.Services
{
    public interface IRefreshService
    {
        event Action RefreshStart;
        event Action RefreshSuccess;
        event Action<string> RefreshFail;

        void Start();
        void Suspend();
        void Resume();
    }
}
