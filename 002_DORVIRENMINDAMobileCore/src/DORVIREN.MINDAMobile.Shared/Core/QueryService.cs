using System;
using System.Net.Http;
using System.Threading;
using DORVIREN.MINDAMobile.Core.CompositeViewModels;
using DORVIREN.MINDAMobile.Core.Data;
using DORVIREN.MINDAMobile.Core.Infrastructure.Navigation;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Interface;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Framework;
using DORVIREN.MINDAMobile.Core.Seeds;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.WebService;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Reporting;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Data.Providers;
using DORVIREN.MINDAMobile.Core.UserControls;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Infrastructure;
using System.Net.Sockets;
using Microsoft.Maui.Controls;
using DORVIREN.MINDAMobile.Core.CompositeViewModels.Herds;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Services
{
    public class QueryServiceLocker : IDisposable
    {
        private object _lock;

        public QueryServiceLocker(object lockObject, string tag = "")
        {
            _lock = lockObject;
            Monitor.Enter(_lock);
        }

        public void Dispose()
        {
            Monitor.Exit(_lock);
        }
    }
}
