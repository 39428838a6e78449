/*
 * Collects the bull code for the current mating event, either typed or taken from a saved semen
 * batch. Initialise copies any code already on the event into BullCode and loads the favourite
 * batches, narrowed by the event's product. SelectBatch or UpdateEvent then write the code back to
 * the event. The product also decides which format IsBullCodeValid checks and which helper text is
 * shown.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;
using System.Text.RegularExpressions;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class EnterBullCodeViewModel : AnimalEventStepBaseViewModel<MatingEvent>
    {
        public EnterBullCodeViewModel(DataContext dataContext,
                                      ApplicationSettings settings)
            : base(dataContext, settings)
        {
            FavouriteBatches = new List<SemenBatch>();
        }

        public string Title => "Bull code";

        private Product? ChosenProduct => Event.Data.Product;

        /// <summary>
        /// Null when the event has no bull code yet, so BullCode starts empty.
        /// </summary>
        private string EnteredBullCode => Event.Data.BullCode?.ToString();

        public string BullCode { get; set; }

        public string SemenBatch { get; set; }

        public List<SemenBatch> FavouriteBatches { get; set; }

        public bool CanNext => !string.IsNullOrEmpty(BullCode);

        /// <summary>
        /// True when any cows are queued to mate for the current herd.
        /// </summary>
        public bool HasCowsToMate => _dataContext.CowsToMate.Any(_session.CurrentHerd.AnimalGroupBPNumber);

        public string FormatHelperText
        {
            get
            {
                return ChosenProduct == Product.NonDORVIRENProduct
                    ? "Bull code"
                    : "e.g. 123456";
            }
        }

        public void Initialise()
        {
            if (Event != null)
            {
                BullCode = EnteredBullCode;
            }

            try
            {
                var allBatches = _dataContext.SemenBatches.GetAll();
                ListFavouriteBatches(allBatches);
            }
            // it could be a bad date format in db: in this case, update all batches and read them again
            catch (FormatException exc)
            {
                LogHelper.Info("Semen batch query", "Error in date format from SemenBatches: " + exc.Message);
                _dataContext.SemenBatches.UpdateAll();
                var allBatches = _dataContext.SemenBatches.GetAll();
                ListFavouriteBatches(allBatches);
            }
            catch (Exception exc)
            {
                // Any other failure is only logged, so FavouriteBatches stays as it was, which is
                // the empty list from the constructor on first load.
                LogHelper.Info("Semen batch query", "Error retrieving from SemenBatches: " + exc.Message);
            }
        }

        private void ListFavouriteBatches(List<SemenBatch> allBatches)
        {
            // With no product chosen, the favourites list is left unchanged.
            if (!ChosenProduct.HasValue)
            {
                return;
            }

            switch (ChosenProduct)
            {
                // Alpha products show only batches whose bull code has six digits; their batch
                // code is not checked.
                case Product alpha when alpha.IsAlpha():
                    FavouriteBatches = allBatches.Where(x => IsDORVIRENBullCode(x.BullCode)).ToList();
                    break;

                case Product.NonDORVIRENProduct:
                    // Non-DORVIREN products show every saved batch.
                    FavouriteBatches = allBatches;
                    break;

                default:
                    // Any other product needs both a liquid or frozen batch code format and a
                    // six-digit bull code.
                    FavouriteBatches = allBatches.Where(x => (IsFrozen(x.BatchCode) || IsLiquid(x.BatchCode))
                                                            && IsDORVIRENBullCode(x.BullCode)).ToList();
                    break;
            }
        }

        private bool IsLiquid(string code)
        {
            return Regex.IsMatch(code, MobileAppConstants.LiquidBatchFormat);
        }

        private bool IsFrozen(string code)
        {
            return Regex.IsMatch(code, MobileAppConstants.FrozenBatchFormat);
        }

        private bool IsDORVIRENBullCode(int code)
        {
            // Inclusive range of all six-digit numbers, e.g. 100000 and 999999 pass, 99999 fails.
            return code >= 100000 && code <= 999999;
        }

        /// <summary>
        /// Non-DORVIREN codes pass unless they are exactly "0", and null passes too. Other products
        /// need five or six digits with no leading zero, so "12345" and "123456" pass while
        /// "012345" and "1234567" fail.
        /// </summary>
        public bool IsBullCodeValid()
        {
            if (ChosenProduct == Product.NonDORVIRENProduct)
            {
                return BullCode != "0";
            }
            else
            {
                // DORVIREN bull codes
                return BullCode != null && Regex.IsMatch(BullCode, "^[1-9]\\d{4,5}$");
            }
        }

        public DialogContent InvalidBullCodeDialog =>
            new DialogContent()
            {
                Title = "Invalid bull code",
                Message = "The bull code entered is in an invalid format.",
                PositiveButtonText = "Re-type bull code",
            };

        public int MaxFieldLength = 6;

        public void SelectBatch(SemenBatch batch)
        {
            var bullCode = batch.BullCode;
            var batchCode = batch.BatchCode;
            // Sets both the screen value and the event, so they agree without a call to
            // UpdateEvent.
            BullCode = bullCode.ToString();
            Event.Data.BullCode = bullCode;
            Event.Data.SemenBatchCode = batchCode;
        }

        public void UpdateEvent()
        {
            // Text that is not a whole number leaves the event's earlier bull code in place.
            if (int.TryParse(BullCode, out var bull))
            {
                Event.Data.BullCode = bull;
            }
        }

        public void RemoveFavourite(SemenBatch batch)
        {
            // Removed from storage and from the shown list so both stay in step.
            _dataContext.SemenBatches.Delete(batch);
            FavouriteBatches.Remove(batch);
        }
    }
}
