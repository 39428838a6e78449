/*
 * Turns a herd download progress snapshot into one display row per part, in part order, which the
 * sync detail screen lists under its title.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class SyncDetailViewModel
    {
        public List<SyncDetailItemViewModel> SyncItems { get; private set; } = new List<SyncDetailItemViewModel>();

        public string Title => "Sync detail";

        public SyncDetailViewModel()
        {
        }

        public void UpdateItems(HerdDownloadProgress data)
        {
            // The list is replaced before the null check, so passing null clears any rows from an
            // earlier update.
            SyncItems = new List<SyncDetailItemViewModel>();

            if (data == null)
            {
                return;
            }

            // Only DAU parts get a running number, so parts [A, DAU, B, DAU] show the DAU rows as
            // "<description> 1" and "<description> 2".
            int dauCount = 1;
            foreach (HerdDownloadPart part in data.Parts)
            {
                string displayName = part.Type.Description();
                if (part.Type == HerdDownloadPartType.DAU)
                {
                    displayName += $" {dauCount}";
                    dauCount++;
                }
                // The part in progress has no final time yet, so it shows the progress object's
                // live elapsed time instead.
                TimeSpan? timeTaken = (part.Status == HerdDownloadPartStatus.Doing) ? data.CurrentPartElapsed : part.TimeTaken;
                SyncItems.Add(new SyncDetailItemViewModel(displayName, part.Status, part.Failures, timeTaken));
            }
        }
    }
}
