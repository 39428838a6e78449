/*
 * Collects the semen batch number for the current mating event. Initialise copies any batch code
 * already on the event into SemenBatchCode. The validation and helper properties use the event's
 * product to decide whether and how the code is checked, and UpdateEvent writes the typed text
 * back. Alpha and non-DORVIREN products skip every format check, so for them the field is optional
 * and any text is kept.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using System.Text.RegularExpressions;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class EnterSemenBatchViewModel : AnimalEventStepBaseViewModel<MatingEvent>
    {
        public EnterSemenBatchViewModel(DataContext dataContext,
                                        ApplicationSettings settings)
            : base(dataContext, settings)
        {
            FavouriteBatches = new List<SemenBatch>();
        }

        public string Title => "Batch number";

        private Product? ChosenProduct => Event.Data.Product;

        private string EnteredBatchCode => Event.Data.SemenBatchCode;

        public string SemenBatchCode { get; set; }

        /// <summary>
        /// Six characters for alpha or non-DORVIREN products, five for all others.
        /// </summary>
        public int MaxFieldLength
        {
            get
            {
                return ChosenProduct.IsAlpha() || ChosenProduct == Product.NonDORVIRENProduct
                    ? 6
                    : 5;
            }
        }

        public List<SemenBatch> FavouriteBatches { get; set; }

        /// <summary>
        /// A batch code is required only for products other than alpha and non-DORVIREN.
        /// </summary>
        public bool CanNext => ChosenProduct.IsAlpha()
                               || ChosenProduct == Product.NonDORVIRENProduct
                               || !string.IsNullOrEmpty(SemenBatchCode);

        public bool HasCowsToMate => _dataContext.CowsToMate.Any(_session.CurrentHerd.AnimalGroupBPNumber);

        public void Initialise()
        {
            if (Event != null)
            {
                SemenBatchCode = EnteredBatchCode;
            }
        }

        public bool IsBatchCodeValid
        {
            get
            {
                if (ChosenProduct.IsAlpha() || ChosenProduct == Product.NonDORVIRENProduct)
                {
                    return true;
                }

                // A missing code fails here rather than being passed to the regex checks.
                if (SemenBatchCode == null)
                {
                    return false;
                }

                // Valid when the code matches either the liquid or the frozen batch format from
                // MobileAppConstants.
                return IsLiquid(SemenBatchCode) || IsFrozen(SemenBatchCode);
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

        /// <summary>
        /// For checked products, "XY123" and "X" pass but "123" fails, because a letter must lead.
        /// This is looser than IsBatchCodeValid and does not require any digits.
        /// </summary>
        public bool NoInvalidCharacters
        {
            get
            {
                if (ChosenProduct.IsAlpha() || ChosenProduct == Product.NonDORVIRENProduct)
                {
                    return true;
                }

                // 1 or 2 letters, then any number of digits
                return Regex.IsMatch(SemenBatchCode, "^[A-z]{1,2}\\d*$");
            }
        }

        public string FormatHelperText
        {
            get
            {
                return ChosenProduct.IsAlpha() || ChosenProduct == Product.NonDORVIRENProduct
                    ? "e.g. XY123"
                    : "e.g. X123, X1234, XY123";
            }
        }

        public DialogContent InvalidBatchCodeDialog =>
            new DialogContent()
            {
                Title = "Invalid batch number",
                Message = "The batch number entered is in an invalid format.",
                PositiveButtonText = "Re-type batch number",
            };

        public void UpdateEvent()
        {
            // Stored as typed, so an empty or null code is written for optional products.
            Event.Data.SemenBatchCode = SemenBatchCode;
        }
    }
}
