/*
 * Tracks a herd download as an ordered list of parts, each with a status, failure count and time
 * taken, timed by one stopwatch shared by whichever page or part is running. Animal pages index
 * straight into Parts, so extra pages are inserted after position 0 as they appear, pushing the
 * other parts down. Start calls mark an item Doing and start the stopwatch; End calls store its
 * elapsed time, mark it Done and reset the stopwatch, so only one item should be timed at a time.
 */
using DORVIREN.MINDASuite.Core.Utilities;

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core
{
    public class HerdDownloadProgress
    {
        /// <summary>
        /// Begins with one part per distinct value EnumUtil.ToList returns for
        /// HerdDownloadPartType.
        /// </summary>
        public List<HerdDownloadPart> Parts { get; private set; } = HerdDownloadPart.BuildInital();
        /// <summary>
        /// Highest page index with a part; page 0 is whatever part sits at position 0.
        /// </summary>
        private int lastPageIndex = 0;

		private readonly Stopwatch sw = new Stopwatch();
		public System.TimeSpan CurrentPartElapsed => sw.Elapsed;

		public void StartPage(int index)
        {
            // Example: lastPageIndex 2 and index 4 insert page parts at positions 3 and 4 before
            // Parts[4] is marked.
            while (lastPageIndex < index)
            {
                lastPageIndex++;
                Parts.Insert(lastPageIndex, new HerdDownloadPart(HerdDownloadPartType.AnimalPages));
            }

            Parts[index].Status = HerdDownloadPartStatus.Doing;
			sw.Start();

		}

        public void FailPage(int index, int failures)
        {
            // Pages past the last created one are logged with a 1-based number and ignored.
            if (lastPageIndex < index)
            {
                LogHelper.Error("HerdDownloadProgress", $"Fail missing page {index + 1}");
                return;
            }

            Parts[index].Failures = failures;
        }

        public void EndPage(int index, int failures)
        {
            if (lastPageIndex < index)
            {
                LogHelper.Error("HerdDownloadProgress", $"Ended missing page {index + 1}");
                return;
            }

			Parts[index].TimeTaken = sw.Elapsed;
            Parts[index].Status = HerdDownloadPartStatus.Done;
            Parts[index].Failures = failures;

			sw.Stop();
			sw.Reset();
		}

        public void StartPart(HerdDownloadPartType type)
        {
            var part = Parts.FirstOrDefault(p => p.Type == type);
            if (part == null)
            {
                LogHelper.Error("HerdDownloadProgress", $"expected part {type} not found");
                return;
            }

            part.Status = HerdDownloadPartStatus.Doing;
			
			sw.Start();
		}

		public void FailPart(HerdDownloadPartType type, int failures)
        {
            // Expects a part of this type to exist; only its failure count changes, not status or
            // timing.
            var part = Parts.FirstOrDefault(p => p.Type == type);
            part.Failures = failures;
        }

        public void EndPart(HerdDownloadPartType type, int failures)
		{
            var part = Parts.FirstOrDefault(p => p.Type == type);

			part.Status = HerdDownloadPartStatus.Done;
			part.TimeTaken = sw.Elapsed;

			part.Failures = failures;

			sw.Stop();
			sw.Reset();
		}

		public void InitPages(int totalPages)
        {
            // Example: 3 pages with lastPageIndex 0 insert parts at 1 and 2; 0 or 1 page inserts
            // nothing, and pages are never removed.
            while (lastPageIndex < totalPages - 1)
            {
                lastPageIndex++;
                Parts.Insert(lastPageIndex, new HerdDownloadPart(HerdDownloadPartType.AnimalPages));
            }
        }
    }

    public class HerdDownloadPart
    {
        public HerdDownloadPartType Type { get; }
        public System.TimeSpan? TimeTaken { get; set; }
        public HerdDownloadPartStatus Status { get; set; }
        public int Failures { get; set; }

        public HerdDownloadPart(HerdDownloadPartType type)
        {
            Type = type;
            TimeTaken = null;
            Status = HerdDownloadPartStatus.ToDo;
            Failures = 0;
        }

        public static List<HerdDownloadPart> BuildInital()
        {
            return EnumUtil.ToList<HerdDownloadPartType>().Distinct().Select(x => new HerdDownloadPart(x)).ToList();
        }
    }

}
