/*
 * Drives a farm walk screen that steps through the selected farm's paddocks in walk order. It
 * holds the typed cover for the current paddock and saves it as a pending pasture cover when the
 * user moves on. LoadPaddocks must run first, because it fills the paddock list, walk date and
 * farm that the save path reads. SetCurrentPaddock then picks the starting paddock and loads its
 * latest cover as the edit value, while Next and Previous save before moving the index and reload
 * the edit value from the new paddock. FarmWalkPaddockViewModel wraps one paddock for a summary
 * list and counts a cover only if it is dated today.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class EnterPastureCoverViewModel
    {
        /// <summary>
        /// Starts empty, so before LoadPaddocks CurrentPaddock is null and Title falls back to
        /// "Farm Walk".
        /// </summary>
        private List<FarmWalkPaddock> _paddocksInWalkOrder;
        private int _currentPaddockIndex;
        private DateTime _farmWalkDate;
        private Farm _farm;
        /// <summary>
        /// Edit value for the current paddock; null means the input was empty or could not be
        /// parsed.
        /// </summary>
        private decimal? _pastureCoverDecimal;

        private DataContext _dataContext;
        private ApplicationSettings _settings;

        public string Title
        {
            get
            {
                return (CurrentPaddock?.Name) ?? "Farm Walk";
            }
        }
        public FarmWalkPaddock CurrentPaddock
        {
            get
            {
                // With 3 paddocks, index 3 gives null rather than an out-of-range read.
                if (_currentPaddockIndex + 1 > _paddocksInWalkOrder.Count)
                {
                    return null;
                }

                return _paddocksInWalkOrder[_currentPaddockIndex];
            }
        }

        public FarmWalkPaddock PreviousPaddock
        {
            get
            {
                if (_currentPaddockIndex - 1 < 0)
                {
                    return null;
                }

                return _paddocksInWalkOrder[_currentPaddockIndex - 1];
            }
        }

        public FarmWalkPaddock NextPaddock
        {
            get
            {
                // With 3 paddocks, index 2 has no next paddock, so NextText shows "Finish".
                if (_currentPaddockIndex + 1 > _paddocksInWalkOrder.Count - 1)
                {
                    return null;
                }

                return _paddocksInWalkOrder[_currentPaddockIndex + 1];
            }
        }

        public string HelperText
        {
            get
            {
                // This and PreviousPastureCoverText dereference CurrentPaddock, so they need a
                // paddock to be current.
                if (CurrentPaddock.InRotation == false)
                {
                    return "Out of rotation";
                }
                return string.Empty;
            }
        }

        public string PreviousPastureCoverText
        {
            get
            {
                if (CurrentPaddock.PreviousPastureCover != null)
                {
                    // The age text is worked out against the farm walk date, not against today.
                    return CurrentPaddock.PreviousPastureCover.Cover.ToString() + " kg DM/ha (" + CurrentPaddock.PreviousPastureCover.Date.GetDifferenceString(_farmWalkDate) + ")";
                }
                return "No previous pasture covers";
            }
        }

        public string NextText
        {
            get
            {
                if (NextPaddock == null)
                {
                    return "Finish";
                }
                // Puts the trimmed paddock name in brackets on a second line under "Next".
                return String.Format("Next{1}({0})", TrimAndEllipse(NextPaddock.Name, 20), System.Environment.NewLine);
            }
        }

        public string PreviousText
        {
            get
            {
                if (PreviousPaddock == null)
                {
                    return string.Empty;
                }

                return String.Format("Previous{1}({0})", TrimAndEllipse(PreviousPaddock.Name, 20), System.Environment.NewLine);
            }
        }

        /// <summary>
        /// Keeps the result within the limit: a 25-character name becomes its first 17 characters
        /// plus "...", 20 in all, while names of 20 or fewer pass unchanged.
        /// </summary>
        private string TrimAndEllipse(String stringToTrim, int limit)
        {
            if (stringToTrim.Length > limit)
            {
                return stringToTrim.Substring(0, (limit - 3)) + "...";
            }

            return stringToTrim;
        }

        public string PastureCover
        {
            get
            {
                // Gives an empty string when no value is held, since a nullable without a value
                // formats as empty.
                return _pastureCoverDecimal.ToString();
            }
            set
            {
                decimal res;
                // Parses with the current culture; invalid text clears the value rather than
                // keeping the previous one.
                if (Decimal.TryParse(value, out res))
                {
                    _pastureCoverDecimal = res;
                }
                else
                {
                    _pastureCoverDecimal = null;
                }
            }
        }

        public EnterPastureCoverViewModel(DataContext dataContext, ApplicationSettings settings)
        {
            _dataContext = dataContext;
            _settings = settings;
            _paddocksInWalkOrder = new List<FarmWalkPaddock>();
        }

        public void LoadPaddocks(DateTime farmWalkDate)
        {
            // SelectedFarmID must have a value. The walk date is cut to its day so that saved
            // covers carry only the date.
            _paddocksInWalkOrder = _dataContext.Paddocks.GetFarmWalk(_settings.SelectedFarmID.Value, farmWalkDate);
            _farmWalkDate = farmWalkDate.Date;
            _farm = _dataContext.Farms.Get(_settings.SelectedFarmID.Value);
        }



        public void SaveCurrentPasture()
        {
            // Writes only when the paddock has no latest cover or the value differs; a null value
            // equal to a null latest cover is not written.
            if (CurrentPaddock.LatestPastureCover == null || _pastureCoverDecimal != CurrentPaddock.LatestPastureCover.Cover)
            {
                PastureCover pastureCover = new PastureCover
                {
                    FarmId = _farm.ID,
                    FarmName = _farm.Name,
                    FarmOwnerName = _farm.OwnerName,
                    PaddockId = CurrentPaddock.ID,
                    Cover = _pastureCoverDecimal.HasValue ? _pastureCoverDecimal : null,
                    Date = _farmWalkDate,
                    Status = PastureCoverStatus.Pending
                };

                _dataContext.PastureCovers.Update(pastureCover);
                // Recording it as the latest cover lets the value reappear on return and stops an
                // unchanged value being saved again.
                CurrentPaddock.LatestPastureCover = pastureCover;
            }
        }

        public void SetCurrentPaddock(int paddockID)
        {
            FarmWalkPaddock paddock = _paddocksInWalkOrder.FirstOrDefault(x => x.ID == paddockID);
            if (paddock == null)
            {
                // SetCurrentPaddock accepts only paddocks loaded by LoadPaddocks.
                throw new Exception("Paddock with specified paddockID could not be found in list");
            }

            _currentPaddockIndex = _paddocksInWalkOrder.IndexOf(paddock);
            _pastureCoverDecimal = (CurrentPaddock.LatestPastureCover == null) ? (decimal?)null : CurrentPaddock.LatestPastureCover.Cover;
        }

        public void Next()
        {
            // Saving before the index moves ties the typed value to the paddock it was entered
            // for.
            SaveCurrentPasture();
            _currentPaddockIndex++;
            _pastureCoverDecimal = (CurrentPaddock.LatestPastureCover == null) ? (decimal?)null : CurrentPaddock.LatestPastureCover.Cover;
        }

        public void Previous()
        {
            SaveCurrentPasture();
            _currentPaddockIndex--;
            _pastureCoverDecimal = (CurrentPaddock.LatestPastureCover == null) ? (decimal?)null : CurrentPaddock.LatestPastureCover.Cover;
        }
    }

    public class FarmWalkPaddockViewModel
    {
        public FarmWalkPaddock Paddock;

        public FarmWalkPaddockViewModel(FarmWalkPaddock paddock)
        {
            Paddock = paddock;
        }

        public int ID
        {
            get
            {
                return Paddock.ID;
            }
        }

        public string Name
        {
            get
            {
                return Paddock.Name;
            }
        }

        public PastureCoverStatus Status
        {
            get
            {
                // A paddock without a cover dated today is reported as Uploaded, so only today's
                // entries show their own status.
                if (HasCoverValue == false)
                {
                    return PastureCoverStatus.Uploaded;
                }

                return Paddock.LatestPastureCover.Status;
            }
        }

        public string PastureCover
        {
            get
            {
                if (HasCoverValue == false)
                {
                    return FarmWalkSummaryViewModel.EMPTY_VALUE;
                }
                return Paddock.LatestPastureCover.Cover.ToString();
            }
        }

        public bool HasCoverValue
        {
            get
            {
                // Compares against today's local date, not the farm walk date.
                return Paddock.LatestPastureCover?.Date == DateTime.Now.Date;
            }
        }

    }
}
