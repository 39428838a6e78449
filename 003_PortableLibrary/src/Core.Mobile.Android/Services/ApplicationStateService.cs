/********************************************************************************
* ApplicationStateService.cs
* 
* When the app is killed the activities lose their logic and data.
* To overcome this we keep a task with its activity stack and data.
* This task is stored in a file and loaded again when it is needed.
* We only support one task/workflow at the moment.
********************************************************************************/
using System.IO;
using Android.App;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDASuite.Core.Domain;

namespace DORVIREN.MINDASuite.Core.Android.Services
{
	/// <summary>
	/// Root object written to the state file. The DataContract attributes mark exactly which
	/// properties the serializer reads and writes.
	/// </summary>
	[DataContract]
	public class TaskState
	{
		public TaskState()
		{
            ActivityStack = new List<ActivityState>();
			Data = new Dictionary<string, string>();
			// Keeps only the calendar date, with the time at midnight. DataContractSerializer does
			// not run this constructor when reading, so a loaded object takes these values, and
			// the list and dictionary, from the file instead.
			DateTime = System.DateTime.Now.Date;
		}

		#region	[ Properties ]

		[DataMember]
		public DateTime DateTime { get; set; }

		[DataMember]
		public Dictionary<string, string> Data { get; set; }
        
		[DataMember]
		public List<ActivityState> ActivityStack { get; set; }

		#endregion	[ Properties ]
	}

	/// <summary>
	/// One entry in the saved stack: the full class name identifies the activity, and Data holds
	/// its string values.
	/// </summary>
	[DataContract]
    public class ActivityState
    {
        public ActivityState()
        {
            Data = new Dictionary<string, string>();
        }
        #region	[ Properties ]

        [DataMember]
        public string ClassFullName { get; set; }

        [DataMember]
        public Dictionary<string, string> Data { get; set; }

        #endregion	[ Properties ]
    }

	public class ApplicationStateService 
	{
        #region |    Variables    |
		/// <summary>
		/// Null until the first read through Task; Load or Clear fills it.
		/// </summary>
		TaskState _task;
		private readonly string TAG = string.Format("{0} {1}", DORVIREN.MINDASuite.Core.Domain.AppConstants.TAG, "ApplicationStateService");
        /// <summary>
        /// Fixed path in the app's personal folder. Load reads and Save overwrites this single
        /// file, so only one task is kept at a time.
        /// </summary>
        private string filePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/applicationState.xml";
       
        #endregion |    Variables    |
        #region |    Methods and Functions    |

        /// <summary>
        /// Loads lazily: the first read calls Load, and later reads return the cached object.
        /// Changes to that object stay in memory until Save is called.
        /// </summary>
        public TaskState Task
        {
            get
            {
                if (_task == null)
                {
                    Load();
                }
                return _task;
            }
        }

        private void Load()
        {
            try
            {
                // A missing file gives a fresh empty task, which is not written to disk until Save
                // or Clear runs.
                if (!File.Exists(filePath))
                {
                    _task = new TaskState();
                }
                else
                {
                    LogHelper.Info(TAG, "Loading state");
                    using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        DataContractSerializer serializer = new DataContractSerializer(typeof(TaskState));
                        _task = serializer.ReadObject(fs) as TaskState;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(TAG, "Error on loading state: " + ex.Message + ex.StackTrace);
                // Any read or parse failure discards the file's content: Clear replaces the task
                // with an empty one and overwrites the file with it.
                Clear();
            }
        }

        public void Clear()
        {
            _task = new TaskState();
            Save();
        }

        public void Save()
        {
            try
            {
                // File.Create truncates an existing file, so each save replaces the whole previous
                // state.
                using (FileStream fs = File.Create(filePath))
                {
                    LogHelper.Info(TAG, "Saving state");
                    DataContractSerializer serializer = new DataContractSerializer(typeof(TaskState));
                    serializer.WriteObject(fs, _task);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("ApplicationStateService", "Error on saving state: " + ex.Message);
            }
        }


         #endregion |    Methods and Functions    |

    }
}
