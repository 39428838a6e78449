/*
 * Supplies fixed display text for choosing, listing and pairing an EID wand over Bluetooth.
 */
using DORVIREN.MINDASuite.Core;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class WandBLEModalViewModel
    {
        public readonly string AddNewWandText = "Add new wand";
        public readonly string SelectWandDialogTitle = "Select wand to connect";
        public readonly string NoWandsDialogTitle = "No wands paired";
        public readonly string CancelButtonText = "Cancel";


        /// <summary>
        /// Builds a new DialogContent on every read, so changing one copy does not affect later
        /// reads.
        /// </summary>
        public DialogContent PairBluetoothWandDialog
        {
            get
            {
                return new DialogContent
                {
                    Title = "Pair your phone to the EID wand",
                    PositiveButtonText = "Go to settings",
                    NegativeButtonText = "Cancel"
                };
            }
        }

    }
}
