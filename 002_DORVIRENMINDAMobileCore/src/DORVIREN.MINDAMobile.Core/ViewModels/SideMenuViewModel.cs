/*
 * Supplies a menu with the herds and farms the user can access, sorted by herd display name and
 * farm name. It reads and writes the current section through ApplicationSettings and holds the
 * texts for the wand-pairing and Bluetooth dialogs. AvailableHerds and AvailableFarms start as
 * empty lists and are filled only when LoadHerdsAndFarms runs.
 */
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using System.Collections.Generic;
using System.Linq;


namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class SideMenuViewModel
    {
        private DataContext _dataContext;
        private ApplicationSettings _settings;

        private DownloadService _refreshService;

        /// <summary>
        /// Resolved from the IoC container on each access.
        /// </summary>
        public ApplicationSession Session => IoC.Get<ApplicationSession>();

        public readonly string AddNewWandText = "Add new wand";

        public readonly string SelectWandDialogTitle = "Select wand to connect";

        public readonly string NoWandsDialogTitle = "No wands paired";

        public readonly string CancelButtonText = "Cancel";


        public SideMenuViewModel(DataContext dataContext, ApplicationSettings settings, DownloadService refreshService)
        {
            AvailableHerds = new List<Herd>();
            AvailableFarms = new List<Farm>();

            _dataContext = dataContext;
            _settings = settings;
            _refreshService = refreshService;
        }

        public string Username => _settings.UserDisplayName;

        public MindaSection CurrentSection
        {
            // Stored in ApplicationSettings rather than in this instance, so the value is shared
            // with anything else reading the setting.
            get => _settings.CurrentSection;
            set => _settings.CurrentSection = value;
        }

        public List<Herd> AvailableHerds { get; set; }

        public List<Farm> AvailableFarms { get; set; }

        public void LoadHerdsAndFarms()
        {
            // Both lists are replaced wholesale on each load, and OrderBy uses the default string
            // comparer.
            AvailableHerds = _dataContext.Herds.GetAllAccessible().OrderBy(o => o.DisplayName).ToList();
            AvailableFarms = _dataContext.Farms.GetAllAccessible().OrderBy(o => o.Name).ToList();
        }

        /// <summary>
        /// The lists have public setters, so this is null-safe: a null list and an empty list both
        /// give false.
        /// </summary>
        public bool AnyHerds => AvailableHerds?.Any() == true;

        public bool AnyFarms => AvailableFarms?.Any() == true;


        //---Bluetooth---

        public DialogContent DisconnectBluetoothWandDialog => new DialogContent
        {
            Title = "<Replace with current status>",
            PositiveButtonText = "Disconnect",
            NegativeButtonText = "Cancel"
        };

        public DialogContent PairBluetoothWandDialog => new DialogContent
        {
            Title = "Pair your phone to the EID wand",
            PositiveButtonText = "Go to settings",
            NegativeButtonText = "Cancel"
        };

        /// <summary>
        /// The positive button is labelled Cancel and the negative one Settings, so the settings
        /// action comes back as the negative response.
        /// </summary>
        public DialogContent RequireBluetoothPermissionDialog => new DialogContent
        {
            Title = "Access denied",
            Message = "To allow wands to be used, go to your phone Settings > MINDA > Bluetooth",
            PositiveButtonText = "Cancel",
            NegativeButtonText = "Settings"
        };
    }
}
