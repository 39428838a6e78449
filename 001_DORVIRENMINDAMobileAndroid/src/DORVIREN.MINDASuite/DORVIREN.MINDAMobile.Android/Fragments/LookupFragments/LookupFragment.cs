/*
 * Home screen fragment that shows herd and farm feature tiles plus an animal lookup form with four
 * identifier scopes (tag, birth ID, EID and AHB ID), and swaps the tiles for a recent-animals
 * panel once an input gains focus. OnCreateView inflates the layout, sets up the tile adapters and
 * subscribes to view-model and session events, then InitialiseFindAnimal wires the input, focus
 * and auto-advance handlers. Each edit flows through CowIdentifier_TextChanged into the view
 * model, whose CanNext enables the lookup button. ViewAnimal asks the view model for a find result
 * and then either shows a dialog for the highest-priority error or opens ViewAnimalActivity with
 * the animal key. The _binding flag keeps handlers quiet while code writes field text, and
 * Transitioning stops a second lookup from starting while one is under way.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Android.Activities;
using AndroidX.RecyclerView.Widget;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Android.Fragments
{
    [ScreenDescription("Home")]
    public class LookupFragment : BaseSectionWithWandBannerFragment
    {
        /// <summary>
        /// Each view property calls FindViewById on _fragmentView on every access, so none of them
        /// can be used until OnCreateView has assigned _fragmentView.
        /// </summary>
        private new EditText _tag => _fragmentView.FindViewById<EditText>(Resource.Id.lookup_input_animal_tag);
        private new EditText _birthIdPrefix => _fragmentView.FindViewById<EditText>(Resource.Id.lookup_input_birth_id_first_part);
        private new EditText _birthIdYear => _fragmentView.FindViewById<EditText>(Resource.Id.lookup_input_birth_id_year);
        private new EditText _birthIdSequence => _fragmentView.FindViewById<EditText>(Resource.Id.lookup_input_birth_id_last_part);
        private new EditText _eid => _fragmentView.FindViewById<EditText>(Resource.Id.lookup_input_EID);
        private new EditText _ahbIdPrefix => _fragmentView.FindViewById<EditText>(Resource.Id.lookup_input_ahb_id_first_part);
        private new EditText _ahbIdYear => _fragmentView.FindViewById<EditText>(Resource.Id.lookup_input_ahb_id_year);
        private new EditText _ahbIdSequence => _fragmentView.FindViewById<EditText>(Resource.Id.lookup_input_ahb_id_last_part);

        /// <summary>
        /// All four scope radio buttons raise CheckedChange into ToggleViewButton_Click, and
        /// UpdateScopeView sets their Checked state from ViewModel.Scope.
        /// </summary>
        private new RadioButton _scopeTag => _fragmentView.FindViewById<RadioButton>(Resource.Id.lookup_scope_tag);
        private new RadioButton _scopeBirthId => _fragmentView.FindViewById<RadioButton>(Resource.Id.lookup_scope_birth_id);
        private new RadioButton _scopeEid => _fragmentView.FindViewById<RadioButton>(Resource.Id.lookup_scope_eid);
        private new RadioButton _scopeAhbId => _fragmentView.FindViewById<RadioButton>(Resource.Id.lookup_scope_ahb_id);
        /// <summary>
        /// Bind gives this list a new RecentAnimalsAdapter every time it runs, and item clicks look
        /// up the animal at the clicked position.
        /// </summary>
        private new ListView _recentAnimalsList => _fragmentView.FindViewById<ListView>(Resource.Id.lookup_recent_animals_recycler_view);
        private new ImageView _lookup => _fragmentView.FindViewById<ImageView>(Resource.Id.lookup_button);
        private new LinearLayout _layoutTag => _fragmentView.FindViewById<LinearLayout>(Resource.Id.lookup_input_animal_tag_layout);
        private new LinearLayout _layoutBirthId => _fragmentView.FindViewById<LinearLayout>(Resource.Id.lookup_input_birth_id_layout);
        private new LinearLayout _layoutEid => _fragmentView.FindViewById<LinearLayout>(Resource.Id.lookup_input_EID_layout);
        private new LinearLayout _layoutAhbId => _fragmentView.FindViewById<LinearLayout>(Resource.Id.lookup_input_ahb_id_layout);
        /// <summary>
        /// ShowTiles and ShowRecentAnimals always set this scroll view and the recent-animals
        /// layout to opposite visibilities.
        /// </summary>
        private new ScrollView _layoutHomeTile => _fragmentView.FindViewById<ScrollView>(Resource.Id.lookup_home_tile_layout);
        private new LinearLayout _layoutRecentAnimals => _fragmentView.FindViewById<LinearLayout>(Resource.Id.lookup_recent_animals_layout);
        private new TextView _herdGridHeader => _fragmentView.FindViewById<TextView>(Resource.Id.herd_grid_header);
        private new TextView _farmGridHeader => _fragmentView.FindViewById<TextView>(Resource.Id.farm_grid_header);

        private new GridView _herdGridView => _fragmentView.FindViewById<GridView>(Resource.Id.herd_grid_view);
        private new GridView _farmGridView => _fragmentView.FindViewById<GridView>(Resource.Id.farm_grid_view);

        private new RadioGroup _scopeBar => _fragmentView.FindViewById<RadioGroup>(Resource.Id.lookup_search_scope_bar);
        /// <summary>
        /// OnCreateView dereferences this immediately, so it must be set before the view is
        /// created.
        /// </summary>
        public LookupHomeViewModel ViewModel { get; set; }
        /// <summary>
        /// OnResume looks this EID up once as if it had been scanned, then clears it.
        /// </summary>
        public string EidToLookup { get; set; }
        public override MindaSection SectionType => MindaSection.Lookup;

        /// <summary>
        /// True while the recent-animals panel replaces the tiles; ResetFocus, UpdateScopeView and
        /// the delayed keyboard calls only move focus or raise the keyboard when it is set.
        /// </summary>
        private bool showRecentAnimals = false;
        /// <summary>
        /// Holds the session's current herd AnimalGroupBPNumber as of creation or the most recent
        /// herd change.
        /// </summary>
        private string _previousHerd
                   ;
        /// <summary>
        /// Raised while code writes field text or moves focus, so the TextChanged and focus
        /// handlers don't copy values back to the view model, auto-advance or open the recent
        /// panel.
        /// </summary>
        private bool _binding;
        /// <summary>
        /// When true, the parameterless Bind restores view-model defaults and refills the inputs.
        /// It starts false and stays so until the first Bind(bool) finishes, which then leaves it
        /// true.
        /// </summary>
        private bool _resetOnBind;
        /// <summary>
        /// Lets EidScanned run while the menu is open, but only for the pending EidToLookup lookup
        /// in OnResume.
        /// </summary>
        private bool _ignoreMenuOpen;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            _activity.ViewModel.AnimalsLoadComplete += ViewModel_AnimalsLoadComplete;
            ViewModel.GetSession().HerdDetailsCacheChanged += CachedHerdDetailsChanged;


            // The layout has to be inflated before any view property below is read, because each
            // of them searches _fragmentView.
            _fragmentView = inflater.Inflate(Resource.Layout.lookup_new_home, container, false);

            _herdGridHeader.Text = ViewModel.HerdLabel;
            // The bool tells TileAdapter whether it is building herd tiles (true) or farm tiles
            // (false). The click handlers index HerdFeatures and FarmFeatures by position, so each
            // adapter's order must match its list.
            _herdGridView.Adapter = new TileAdapter(_activity, ViewModel, true);
            _herdGridView.ItemClick += HerdTile_ItemClick;
            _herdGridView.ItemSelected += HerdTile_ItemSelected;

            _farmGridHeader.Text = ViewModel.FarmLabel;
            _farmGridView.Adapter = new TileAdapter(_activity, ViewModel, false);
            _farmGridView.ItemClick += FarmTile_ItemClick;
            _farmGridView.ItemSelected += FarmTile_ItemSelected;

            // Scrolling the recent list hides the soft keyboard.
            _recentAnimalsList.ChoiceMode = ChoiceMode.Single;
            _recentAnimalsList.ScrollStateChanged += (sender, e) =>
            {
                HideKeyboard();
            };

            // Takes the starting herd before subscribing, so OnHerdChanged only has to update it
            // from here on.
            _previousHerd = ViewModel.GetSession().CurrentHerd?.AnimalGroupBPNumber;
            ViewModel.HerdChanged += OnHerdChanged;
            ViewModel.FarmChanged += OnFarmChanged;
            ViewModel.BadgesUpdated += ViewModel_BadgesUpdated;

            // Loading paddocks refreshes only the farm tiles, not the herd tiles.
            ViewModel.GetSession().PaddocksLoaded += OnPaddocksLoaded;

            InitialiseFindAnimal();

            return _fragmentView;
        }
        /// <summary>
        /// Passes view-model badge updates to the application-wide RefreshBadges hook, which
        /// OnResume points at ReloadTiles.
        /// </summary>
        private void ViewModel_BadgesUpdated()
        {
            MindaApplication.RefreshBadges?.Invoke();
        }
        private void CachedHerdDetailsChanged(object sender, string animalGroupBPNumber)
        {
            // Reloads only when the changed cache entry is the current herd's. With no current
            // herd, only a null BP number matches.
            if (animalGroupBPNumber == ViewModel.GetSession().CurrentHerd?.AnimalGroupBPNumber)
            {
                ReloadTiles();
            }
        }

        private void ViewModel_AnimalsLoadComplete(object sender, AnimalsLoadedEventArgs e)
        {
            ReloadTiles();
        }

        private void ReloadTiles()
        {
            // Adapter notifications are posted to the UI thread, while RefreshMenuBadges runs on
            // the calling thread.
            _activity.SafeRunOnUiThread(() =>
            {
                (_herdGridView.Adapter as TileAdapter).NotifyDataSetChanged();
                (_farmGridView.Adapter as TileAdapter).NotifyDataSetChanged();
            });
            _activity.RefreshMenuBadges();
        }

        private void HerdTile_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Disabled tiles never take the selected state.
            if (e.View.Enabled)
                e.View.Selected = true;
        }

        private void HerdTile_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (e.View.Enabled)
            {
                // e.Position indexes HerdFeatures directly, so it relies on the adapter order
                // matching that list.
                MindaSection feature = ViewModel.HerdFeatures[e.Position].Section;

                // A feature that needs a sync shows the sync dialog and returns without switching,
                // and in that case the badge call below is skipped.
                if (ViewModel.FeatureRequiresSync(feature))
                {
                    _activity.RequiredToSyncFeatureDialog.Show();
                    return;
                }
                ViewModel.AnyBadgesAreClicked(feature);
                _activity.SwitchApplication(feature);
            }
        }

        private void FarmTile_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (e.View.Enabled)
                e.View.Selected = true;
        }

        private void FarmTile_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Farm tiles switch straight away, with none of the sync check or badge call that herd
            // tiles make.
            if (e.View.Enabled)
                _activity.SwitchApplication(ViewModel.FarmFeatures[e.Position].Section);
        }

        public override void OnResume()
        {
            base.OnResume();

            // IsNavagatingHome is a one-shot flag: this code shows the tiles and then clears it.
            if (ViewModel.GetSession().IsNavagatingHome)
            {
                ShowTiles();
                ViewModel.GetSession().IsNavagatingHome = false;
            }

            // With a Delete add-event status pending, this code reopens the stored animal. It
            // assumes AddEventAnimalKey has a value, and it clears the key and the status only
            // when AddAnimalToRecentAnimals succeeds; on failure both stay pending for the next
            // resume.
            if (ViewModel.GetSession().AddEventStatus == AddEventStatus.Delete)
            {
                if (ViewModel.AddAnimalToRecentAnimals(ViewModel.GetSession().AddEventAnimalKey.Value))
                {
                    var intent = new Intent(_activity, typeof(ViewAnimalActivity));
                    intent.PutExtra(MobileAppConstants.ANIMAL_KEY, ViewModel.GetSession().AddEventAnimalKey.ToString());
                    ViewModel.GetSession().AddEventAnimalKey = null;
                    ViewModel.GetSession().AddEventStatus = AddEventStatus.None;

                    StartActivity(intent);
                }
            }


            // ChangeScope does nothing when the scope already equals LastUsedScope, so typed
            // values survive that case.
            ChangeScope(ViewModel.LastUsedScope);

            // Inputs are reset only on a normal resume of the current section. Example: with
            // KeepStateOnNextResume true, Bind(false) reloads only the recent animals and leaves
            // the fields as typed; the flag is then cleared below, so this applies to one resume
            // only.
            Bind(!KeepStateOnNextResume && ViewModel.IsCurrentSection);
            ResetFocus();
            if (!KeepStateOnNextResume && ViewModel.IsCurrentSection)
                ShowKeyboardAfterDelay();
            else if (!ViewModel.IsCurrentSection)
                HideKeyboard();
            KeepStateOnNextResume = false;
            // Removing the handler before adding it stops repeated resumes from stacking extra
            // ReloadTiles handlers on the static hook.
            MindaApplication.RefreshBadges -= ReloadTiles;
            MindaApplication.RefreshBadges += ReloadTiles;
            UpdateBluetoothBanner(_bluetoothService.SelectedDeviceName, _bluetoothService.WandConnectionStatus);
            // EidScanned checks _ignoreMenuOpen straight away before posting its work, so the flag
            // can safely be lowered right after the call. Clearing EidToLookup keeps the lookup
            // from running again on later resumes.
            if (!string.IsNullOrEmpty(EidToLookup))
            {
                _ignoreMenuOpen = true;
                EidScanned(this, new EidScannedEventArgs(EidToLookup));
                _ignoreMenuOpen = false;
                EidToLookup = null;
            }
        }

        protected override void UploadService_StatusChanged()
        {
            //Don't need the base behaviour
        }

        public override void OnDestroy()
        {
            ViewModel.HerdChanged -= OnHerdChanged;
            ViewModel.FarmChanged -= OnFarmChanged;
            ViewModel.GetSession().PaddocksLoaded -= OnPaddocksLoaded;
            ViewModel.GetSession().AutofillBirthIdPrefixSettingChanged -= UpdateBirthIdPrefixAfterSettingChanged;
            ViewModel.GetSession().HerdDetailsCacheChanged -= CachedHerdDetailsChanged;

            MindaApplication.RefreshBadges -= ReloadTiles;

            base.OnDestroy();
        }

        private void OnHerdChanged(object sender, EventArgs arguments)
        {
            // On the UI thread this records the new herd, updates the header (with fallback text
            // when there is no herd), refreshes the tiles through the load handler with null args,
            // and returns to the tile view. It then rebinds, which resets the inputs once
            // _resetOnBind is true.
            _activity.SafeRunOnUiThread(() =>
            {
                if (ViewModel != null)
                {
                    _previousHerd = ViewModel.GetSession().CurrentHerd?.AnimalGroupBPNumber;

                    _herdGridHeader.Text = ViewModel.GetSession().CurrentHerd != null ? ViewModel.GetSession().CurrentHerd.DisplayName : "No herd available";
                    ViewModel_AnimalsLoadComplete(sender, null);
                    _herdGridView.InvalidateViews();

                    ShowTiles();

                    Bind();

                    // For non-tag scopes, ToggleViews reads the scope back from the checked radio
                    // button, resets the inputs if it differs, and refreshes the lookup button
                    // state.
                    if (ViewModel.Scope != LookupScope.Tag)
                        ToggleViews();
                }
            });
        }

        private void OnFarmChanged(object sender, EventArgs arguments)
        {
            // Does the same as a herd change but without reloading tiles or recording the herd,
            // and it always calls ToggleViews.
            _activity.SafeRunOnUiThread(() =>
            {
                if (ViewModel != null)
                {
                    _farmGridHeader.Text = ViewModel.GetSession().CurrentFarm != null ? ViewModel.GetSession().CurrentFarm.DisplayName : "No farm available";
                    _farmGridView.InvalidateViews();

                    ShowTiles();

                    Bind();
                    ToggleViews();
                }
            });
        }

        private void OnPaddocksLoaded()
        {
            _activity.SafeRunOnUiThread(() =>
            {
                (_farmGridView.Adapter as TileAdapter).NotifyDataSetChanged();
            });
        }

        private void InitialiseFindAnimal()
        {
            // Runs once, from OnCreateView. The handlers below are attached inside UI-thread
            // blocks, and UpdateScopeView runs between the two blocks.
            _activity.SafeRunOnUiThread(() =>
            {
                _scopeTag.CheckedChange += ToggleViewButton_Click;
                _scopeBirthId.CheckedChange += ToggleViewButton_Click;
                _scopeEid.CheckedChange += ToggleViewButton_Click;
                _scopeAhbId.CheckedChange += ToggleViewButton_Click;

                _lookup.Enabled = ViewModel.CanNext;

                ResetEditTexts();

                // Forces the birth ID prefix to upper case, for example "ab12" becomes "AB12" with
                // the caret at the end. Writing Text raises TextChanged again, and that nested
                // pass stops because the text is already upper case. This handler is attached
                // first, so the later prefix handlers see the upper-case text.
                _birthIdPrefix.TextChanged += (sender, e) =>
                {
                    var ctrl = (EditText)sender;

                    if (ctrl.Text != ctrl.Text.ToUpper())
                    {
                        ctrl.Text = ctrl.Text.ToUpper();
                        ctrl.SetSelection(ctrl.Text.Length);
                    }
                };

                SetupBirthIdInputAutofocus();

                SetupAhbIdInputAutofocus();

                //FindAnAnimal Tab event handlers
                _tag.TextChanged += CowIdentifier_TextChanged;
                _birthIdPrefix.TextChanged += CowIdentifier_TextChanged;
                _birthIdSequence.TextChanged += CowIdentifier_TextChanged;
                _birthIdYear.TextChanged += CowIdentifier_TextChanged;
                _eid.TextChanged += CowIdentifier_TextChanged;
                _ahbIdPrefix.TextChanged += CowIdentifier_TextChanged;
                _ahbIdSequence.TextChanged += CowIdentifier_TextChanged;
                _ahbIdYear.TextChanged += CowIdentifier_TextChanged;

                // Done or Next on the last field of each scope starts a lookup. The birth ID and
                // AHB ID prefix and year fields instead use their Done actions to move focus, as
                // set up in the Setup methods.
                _birthIdSequence.EditorAction += OnEditorAction;
                _tag.EditorAction += OnEditorAction;
                _eid.EditorAction += OnEditorAction;
                _ahbIdSequence.EditorAction += OnEditorAction;

                _lookup.Click += (sender, e) => ViewAnimal();

                // Transitioning blocks a second tap while a lookup is running. Any exception
                // rebinds and clears Transitioning instead of propagating, so the list can be
                // tapped again.
                _recentAnimalsList.ItemClick += (sender, args) =>
                {
                    try
                    {
                        if (Transitioning) return;
                        Transitioning = true;
                        var item = ((RecentAnimalsAdapter)_recentAnimalsList.Adapter)[args.Position];
                        ViewAnimal(item.AnimalKey);
                    }
                    catch
                    {
                        Bind();
                        Transitioning = false;
                    }
                };
            });

            UpdateScopeView();

            _activity.SafeRunOnUiThread(() =>
            {
                // Focusing any input, except while binding, swaps the tiles for the recent-animals
                // panel.
                _tag.FocusChange += TextBox_FocusChange;
                _birthIdPrefix.FocusChange += TextBox_FocusChange;
                _birthIdSequence.FocusChange += TextBox_FocusChange;
                _birthIdYear.FocusChange += TextBox_FocusChange;
                _eid.FocusChange += TextBox_FocusChange;
                _ahbIdPrefix.FocusChange += TextBox_FocusChange;
                _ahbIdSequence.FocusChange += TextBox_FocusChange;
                _ahbIdYear.FocusChange += TextBox_FocusChange;
            });

            // OnDestroy detaches this handler again.
            ViewModel.GetSession().AutofillBirthIdPrefixSettingChanged += UpdateBirthIdPrefixAfterSettingChanged;
        }
        /// <summary>
        /// Keeps the birth ID prefix in step with the autofill setting. Example: with herd Name
        /// "ABCD" in the prefix, turning the setting off empties both the prefix and
        /// BirthIDParticipantCode. Turning it on fills the herd name only into an empty prefix.
        /// These Text writes happen outside _binding, so the TextChanged handlers, including
        /// auto-advance at four characters, also run.
        /// </summary>
        private void UpdateBirthIdPrefixAfterSettingChanged(bool wasEnabled, bool nowEnabled)
        {
            if (wasEnabled && !nowEnabled)
            {
                if (_birthIdPrefix.Text == ViewModel.GetSession().CurrentHerd?.Name)
                {
                    _birthIdPrefix.Text = "";
                    ViewModel.BirthIDParticipantCode = "";
                }
            }
            else if (!wasEnabled && nowEnabled && string.IsNullOrEmpty(_birthIdPrefix.Text))
            {
                var herdCode = ViewModel.GetSession().CurrentHerd?.Name;
                _birthIdPrefix.Text = herdCode;
                ViewModel.BirthIDParticipantCode = herdCode;
            }
        }

        /// <summary>
        /// Splits the birth ID into prefix, year and sequence. Reaching 4 prefix characters or 2
        /// year characters (when not binding) fires Done on that field, and its EditorAction
        /// handler moves focus on. Example: typing the 4th prefix character moves focus to the
        /// year. The sequence has no auto-advance; its Done goes to OnEditorAction and starts a
        /// lookup.
        /// </summary>
        private void SetupBirthIdInputAutofocus()
        {
            _birthIdPrefix.TextChanged += (sender, e) =>
            {
                if (_birthIdPrefix.Text.Length == 4 && !_binding)
                {
                    _birthIdPrefix.OnEditorAction(global::Android.Views.InputMethods.ImeAction.Done);
                }
            };

            _birthIdPrefix.EditorAction += (sender, e) =>
            {
                if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Done)
                {
                    _birthIdYear.RequestFocus();
                }
            };

            _birthIdYear.TextChanged += (sender, e) =>
            {
                if (_birthIdYear.Text.Length == 2 && !_binding)
                {
                    _birthIdYear.OnEditorAction(global::Android.Views.InputMethods.ImeAction.Done);
                }
            };

            _birthIdYear.EditorAction += (sender, e) =>
            {
                if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Done)
                {
                    _birthIdSequence.RequestFocus();
                }
            };

            // Backspace on an empty year field acts on key-down only, and the early key-up return
            // stops one press from acting twice. Handled stays false so the widget still gets the
            // key. Example: prefix "ABCD" with an empty year leaves prefix "ABC" focused with the
            // caret at the end; the length falls below 4, so no auto-advance fires.
            _birthIdYear.KeyPress += (sender, e) =>
            {
                e.Handled = false;
                if (e.Event.Action == KeyEventActions.Up) return;

                if (e.KeyCode == Keycode.Del && _birthIdYear.SelectionStart == 0 && string.IsNullOrEmpty(_birthIdYear.Text))
                {
                    if (_birthIdPrefix.Text.Length > 0)
                    {
                        _birthIdPrefix.Text = _birthIdPrefix.Text.Remove(_birthIdPrefix.Text.Length - 1);
                    }
                    _birthIdPrefix.RequestFocus();
                    _birthIdPrefix.SetSelection(_birthIdPrefix.Text.Length);
                }
            };

            // Backspace on an empty sequence field chains back into the year field the same way.
            _birthIdSequence.KeyPress += (sender, e) =>
            {
                e.Handled = false;
                if (e.Event.Action == KeyEventActions.Up) return;

                if (e.KeyCode == Keycode.Del && _birthIdSequence.SelectionStart == 0 && string.IsNullOrEmpty(_birthIdSequence.Text))
                {
                    if (_birthIdYear.Text.Length > 0)
                    {
                        _birthIdYear.Text = _birthIdYear.Text.Remove(_birthIdYear.Text.Length - 1);
                    }
                    _birthIdYear.RequestFocus();
                    _birthIdYear.SetSelection(_birthIdYear.Text.Length);
                }
            };
        }

        /// <summary>
        /// Works like the birth ID setup, except that the AHB prefix advances at 7 characters and
        /// is not forced to upper case.
        /// </summary>
        private void SetupAhbIdInputAutofocus()
        {
            _ahbIdPrefix.TextChanged += (sender, e) =>
            {
                if (_ahbIdPrefix.Text.Length == 7 && !_binding)
                {
                    _ahbIdPrefix.OnEditorAction(global::Android.Views.InputMethods.ImeAction.Done);
                }
            };

            _ahbIdPrefix.EditorAction += (sender, e) =>
            {
                if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Done)
                {
                    _ahbIdYear.RequestFocus();
                }
            };

            _ahbIdYear.TextChanged += (sender, e) =>
            {
                if (_ahbIdYear.Text.Length == 2 && !_binding)
                {
                    _ahbIdYear.OnEditorAction(global::Android.Views.InputMethods.ImeAction.Done);
                }
            };

            _ahbIdYear.EditorAction += (sender, e) =>
            {
                if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Done)
                {
                    _ahbIdSequence.RequestFocus();
                }
            };

            // Backspace on an empty AHB year field removes the prefix's last character and moves
            // focus to the prefix.
            _ahbIdYear.KeyPress += (sender, e) =>
            {
                e.Handled = false;
                if (e.Event.Action == KeyEventActions.Up) return;

                if (e.KeyCode == Keycode.Del && _ahbIdYear.SelectionStart == 0 && string.IsNullOrEmpty(_ahbIdYear.Text))
                {
                    if (_ahbIdPrefix.Text.Length > 0)
                    {
                        _ahbIdPrefix.Text = _ahbIdPrefix.Text.Remove(_ahbIdPrefix.Text.Length - 1);
                    }
                    _ahbIdPrefix.RequestFocus();
                    _ahbIdPrefix.SetSelection(_ahbIdPrefix.Text.Length);
                }
            };

            // Backspace on an empty AHB sequence field chains back into the AHB year field.
            _ahbIdSequence.KeyPress += (sender, e) =>
            {
                e.Handled = false;
                if (e.Event.Action == KeyEventActions.Up) return;

                if (e.KeyCode == Keycode.Del && _ahbIdSequence.SelectionStart == 0 && string.IsNullOrEmpty(_ahbIdSequence.Text))
                {
                    if (_ahbIdYear.Text.Length > 0)
                    {
                        _ahbIdYear.Text = _ahbIdYear.Text.Remove(_ahbIdYear.Text.Length - 1);
                    }
                    _ahbIdYear.RequestFocus();
                    _ahbIdYear.SetSelection(_ahbIdYear.Text.Length);
                }
            };
        }

        private void OnEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // Shared by the last field of each scope. Both Done and Next start a lookup, but only
            // when the view model reports CanNext.
            if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Done || e.ActionId == global::Android.Views.InputMethods.ImeAction.Next)
            {
                if (ViewModel.CanNext)
                    ViewAnimal();
            }
        }

        private void TextBox_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // Only a focus gain opens the panel. The _binding check keeps the focus that Bind and
            // ResetFocus set in code from opening it.
            if (e.HasFocus && !showRecentAnimals && !_binding)
            {
                ShowRecentAnimals();
            }
        }

        protected override void EidScanned(object sender, EidScannedEventArgs e)
        {
            // Scans are ignored while the onboarding modal or loading layout is showing, or while
            // the menu is open unless _ignoreMenuOpen is set.
            if (_activity.OnboardingModalIsShowing || LoadingLayoutShown || (_activity.IsMenuOpen && !_ignoreMenuOpen))
                return;

            _activity.SafeRunOnUiThread(() =>
            {
                // Switching to the EID scope resets the fields first. The EID text is then written
                // outside _binding, so CowIdentifier_TextChanged copies it into the view model
                // before ViewAnimal reads it. CloseDialog clears Transitioning when an error
                // dialog exists, which lets this lookup proceed.
                ChangeScope(LookupScope.Eid);
                _eid.Text = e.Eid;
                CloseDialog();
                ShowRecentAnimals();
                ViewAnimal();
            });
        }

        private void ChangeScope(LookupScope newScope)
        {
            // Returns early for the same scope so the fields aren't wiped. Otherwise it updates
            // the scope view, resets the inputs to defaults and recomputes the button state.
            if (newScope == ViewModel.Scope)
                return;

            ViewModel.Scope = newScope;
            UpdateScopeView();
            ResetEditTexts();

            _lookup.Enabled = ViewModel.CanNext;
        }

        /// <summary>
        /// UpdateScopeView raises this while it sets Checked in code, so those changes don't run
        /// ToggleViewButton_Click.
        /// </summary>
        private bool _ignoreCheckedChanged = false;
        /// <summary>
        /// This handler may run more than once for one user switch. ToggleViews resets the fields
        /// only when the scope it derives actually changes, so repeat calls leave them alone.
        /// </summary>
        private void ToggleViewButton_Click(object sender, EventArgs e)
        {
            if (!_ignoreCheckedChanged)
            {
                ShowRecentAnimals();

                ToggleViews();
                // OnResume and ShowTiles restore this remembered scope.
                ViewModel.LastUsedScope = ViewModel.Scope;
            }
        }

        private void ToggleViews()
        {
            _activity.SafeRunOnUiThread(() =>
            {
                // Takes the first checked button in the order tag, birth ID, EID, AHB ID. If none
                // is checked, Scope keeps its old value and nothing is reset.
                var scopeChanged = ViewModel.Scope;
                if (_scopeTag.Checked)
                    ViewModel.Scope = LookupScope.Tag;
                else if (_scopeBirthId.Checked)
                    ViewModel.Scope = LookupScope.BirthId;
                else if (_scopeEid.Checked)
                    ViewModel.Scope = LookupScope.Eid;
                else if (_scopeAhbId.Checked)
                    ViewModel.Scope = LookupScope.AhbId;

                if (scopeChanged != ViewModel.Scope)
                {
                    UpdateScopeView();
                    ResetEditTexts();
                }
                _lookup.Enabled = ViewModel.CanNext;
            });
        }
        /// <summary>
        /// Overrides the reset for a single Bind call only, then sets _resetOnBind back to true.
        /// Later parameterless Binds (herd or farm change, back press, failed lookup) therefore
        /// reset the inputs.
        /// </summary>
        public void Bind(bool resetInputs)
        {
            _resetOnBind = resetInputs;
            Bind();
            _resetOnBind = true;
        }
        /// <summary>
        /// When resetting, this restores view-model defaults and refills the inputs under _binding
        /// so no handler echoes them back, then resets focus. It always reloads the recent animals
        /// into a new adapter.
        /// </summary>
        public override void Bind()
        {
            if (ViewModel == null)
                return;

            _binding = true;

            if (_resetOnBind)
            {
                ViewModel.SetDefaults();
                _tag.Text = ViewModel.CowNumber;
                _birthIdPrefix.Text = ViewModel.BirthIDParticipantCode;
                _birthIdSequence.Text = ViewModel.BirthIDSequenceNumber;
                _birthIdYear.Text = ViewModel.BirthIDYear;
                _eid.Text = ViewModel.Eid;
                _ahbIdPrefix.Text = ViewModel.AhbIDHerdCode;
                _ahbIdSequence.Text = ViewModel.AhbIDSequenceNumber;
                _ahbIdYear.Text = ViewModel.AhbIDYear;

                ResetFocus();

                // The keyboard request runs 100 ms later and re-checks showRecentAnimals at that
                // point, so a return to the tiles in the meantime cancels it. _activity?. skips
                // the request when there is no activity.
                new Handler().PostDelayed(() =>
                {
                    _activity?.SafeRunOnUiThread(() =>
                    {
                        if (showRecentAnimals)
                            ShowKeyboard();
                    });
                }, 100);
            }

            ViewModel.LoadRecentAnimals();
            var adapter = new RecentAnimalsAdapter(_activity, ViewModel.RecentAnimals);
            _recentAnimalsList.Adapter = adapter;

            _binding = false;
        }

        private void FocusTextbox(EditText textboxView)
        {
            // The field is made focusable in touch mode before focus is requested, and the caret
            // is placed at the end of its text.
            textboxView.FocusableInTouchMode = true;
            textboxView.Focusable = true;
            textboxView.RequestFocus();
            textboxView.SetSelection(textboxView.Text.Length);
        }

        public override void ResetFocus()
        {
            base.ResetFocus();

            // For birth ID, the sequence gets focus if it has text, otherwise the year if the
            // prefix has text, otherwise the prefix. Example: prefix "ABCD" with an empty year and
            // sequence focuses the year. For AHB ID the middle test checks the year's own text
            // rather than the prefix's.
            if (showRecentAnimals) // bring the keyboard back up
            {
                switch (ViewModel.Scope)
                {
                    case LookupScope.Tag:
                        FocusTextbox(_tag);
                        break;
                    case LookupScope.BirthId:
                        if (!string.IsNullOrEmpty(_birthIdSequence.Text))
                            FocusTextbox(_birthIdSequence);
                        else if (!string.IsNullOrEmpty(_birthIdPrefix.Text))
                            FocusTextbox(_birthIdYear);
                        else
                            FocusTextbox(_birthIdPrefix);
                        break;
                    case LookupScope.Eid:
                        FocusTextbox(_eid);
                        break;
                    case LookupScope.AhbId:
                        if (!string.IsNullOrEmpty(_ahbIdSequence.Text))
                            FocusTextbox(_ahbIdSequence);
                        else if (!string.IsNullOrEmpty(_ahbIdYear.Text))
                            FocusTextbox(_ahbIdYear);
                        else
                            FocusTextbox(_ahbIdPrefix);
                        break;
                }
            }
        }

        private void CowIdentifier_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Copies all eight fields on every edit, not only the one that changed. The button
            // state is recomputed even while binding.
            if (!_binding)
            {
                ViewModel.CowNumber = _tag.Text;
                ViewModel.BirthIDParticipantCode = _birthIdPrefix.Text;
                ViewModel.BirthIDSequenceNumber = _birthIdSequence.Text;
                ViewModel.BirthIDYear = _birthIdYear.Text;
                ViewModel.Eid = _eid.Text;
                ViewModel.AhbIDHerdCode = _ahbIdPrefix.Text;
                ViewModel.AhbIDSequenceNumber = _ahbIdSequence.Text;
                ViewModel.AhbIDYear = _ahbIdYear.Text;
            }

            _lookup.Enabled = ViewModel.CanNext;
        }

        private void ShowTiles()
        {
            // Moving focus to the scope bar takes it off the inputs before the keyboard is hidden.
            // showRecentAnimals is cleared before UpdateScopeView, so restoring LastUsedScope
            // doesn't grab focus or raise the keyboard.
            _layoutRecentAnimals.Visibility = ViewStates.Gone;
            _layoutHomeTile.Visibility = ViewStates.Visible;
            _scopeBar.RequestFocus();
            HideKeyboard();
            showRecentAnimals = false;
            ViewModel.Scope = ViewModel.LastUsedScope;
            UpdateScopeView();
        }

        private void ShowRecentAnimals()
        {
            // Changes only visibility and the flag, and leaves focus and the keyboard alone.
            _layoutRecentAnimals.Visibility = ViewStates.Visible;
            _layoutHomeTile.Visibility = ViewStates.Gone;
            showRecentAnimals = true;
        }

        private void ViewAnimal(int animalKey)
        {
            // If the animal can't be added to the recent list, this rebinds and clears
            // Transitioning so another lookup can start. On success Transitioning is left set here
            // and the activity is opened.
            if (ViewModel.AddAnimalToRecentAnimals(animalKey))
            {
                var intent = new Intent(_activity, typeof(ViewAnimalActivity));
                intent.PutExtra(MobileAppConstants.ANIMAL_KEY, animalKey.ToString());
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, "View details");
                StartActivity(intent);
            }
            else
            {
                Bind();
                Transitioning = false;
            }
        }

        /// <summary>
        /// Holds the most recent lookup error dialog; CreateDialog closes any existing one before
        /// building a new one.
        /// </summary>
        private AlertDialog _lookupErrorDialog;
        private void CreateDialog(DialogContent dialog)
        {
            CloseDialog();

            // The callback passed to DialogContentHelper.Build clears Transitioning, so a new
            // lookup becomes possible once it runs.
            _lookupErrorDialog = DialogContentHelper.Build(dialog, _activity, null, null, () => Transitioning = false);
            _lookupErrorDialog.Show();
        }

        private void CloseDialog()
        {
            if (_lookupErrorDialog != null)
            {
                Transitioning = false;
                _lookupErrorDialog.Dismiss();
            }
        }

        /// <summary>
        /// A new list is built on each access. Its order sets the priority: NoHerd, then NotFound,
        /// then MultipleMatches.
        /// </summary>
        private List<FindCowResult> PrioritisedErrorResults => new List<FindCowResult>()
        {
            FindCowResult.NoHerd,
            FindCowResult.NotFound,
            FindCowResult.MultipleMatches
        };

        /// <summary>
        /// Returns the first priority flag present in the combined flags, or null if none is
        /// present. Example: NotFound | MultipleMatches gives NotFound.
        /// </summary>
        private FindCowResult? GetPrimaryErrorResult(FindCowResult combined)
        {
            for (int i = 0; i < PrioritisedErrorResults.Count; i++)
            {
                if (combined.HasFlag(PrioritisedErrorResults[i]))
                    return PrioritisedErrorResults[i];
            }
            return null;
        }

        private void ViewAnimal()
        {
            // This is the entry point for the button, editor actions and scans. Transitioning is
            // set before the find so repeated triggers return early.
            if (Transitioning) return;
            Transitioning = true;

            var findAnimalResult = ViewModel.GetFindAnimalResult();
            var primaryErrorResult = GetPrimaryErrorResult(findAnimalResult);

            if (primaryErrorResult != null)
            {
                // The error path leaves Transitioning set until the dialog callback or CloseDialog
                // clears it.
                CreateDialog(ViewModel.DialogFor(primaryErrorResult.Value));
            }
            else
            {
                // With no error flag, ViewModel.Animal is expected to hold the found animal.
                ViewAnimal(ViewModel.Animal.AnimalKey);
            }
        }

        private void UpdateScopeView()
        {
            _activity.SafeRunOnUiThread(() =>
            {
                // Each of the four scopes is handled on its own branch. The matching scope is
                // shown, coloured primary and checked, and takes focus and the keyboard if the
                // panel is open; the others are hidden, coloured as sub-headings and unchecked.
                _ignoreCheckedChanged = true;
                if (ViewModel.Scope == LookupScope.Tag)
                {
                    _layoutTag.Visibility = ViewStates.Visible;
                    _scopeTag.SetTextColor(Resources.GetColor(Resource.Color.textPrimary));
                    _scopeTag.Checked = true;
                    // The tag and EID hints show ViewModel.PlaceholderText wrapped in two small
                    // tags.
                    _tag.HintFormatted = Html.FromHtml("<small><small> " + ViewModel.PlaceholderText + " </small></small>");
                    if (showRecentAnimals)
                    {
                        _tag.RequestFocus();
                        ShowKeyboard();
                    }
                }
                else
                {
                    _layoutTag.Visibility = ViewStates.Gone;
                    _scopeTag.SetTextColor(Resources.GetColor(Resource.Color.textSubHeading));
                    _scopeTag.Checked = false;
                }

                if (ViewModel.Scope == LookupScope.BirthId)
                {
                    _layoutBirthId.Visibility = ViewStates.Visible;
                    _scopeBirthId.SetTextColor(Resources.GetColor(Resource.Color.textPrimary));
                    _scopeBirthId.Checked = true;
                    if (showRecentAnimals)
                    {
                        // The year gets focus when the prefix already has text, such as an
                        // autofilled herd code.
                        if (!string.IsNullOrEmpty(_birthIdPrefix.Text))
                            _birthIdYear.RequestFocus();
                        else
                            _birthIdPrefix.RequestFocus();
                        ShowKeyboard();
                    }
                }
                else
                {
                    _layoutBirthId.Visibility = ViewStates.Gone;
                    _scopeBirthId.SetTextColor(Resources.GetColor(Resource.Color.textSubHeading));
                    _scopeBirthId.Checked = false;
                }

                if (ViewModel.Scope == LookupScope.Eid)
                {
                    _layoutEid.Visibility = ViewStates.Visible;
                    _scopeEid.SetTextColor(Resources.GetColor(Resource.Color.textPrimary));
                    _scopeEid.Checked = true;
                    _eid.HintFormatted = Html.FromHtml("<small><small> " + ViewModel.PlaceholderText + " </small></small>");
                    if (showRecentAnimals)
                    {
                        _eid.RequestFocus();
                        ShowKeyboard();
                    }
                }
                else
                {
                    _layoutEid.Visibility = ViewStates.Gone;
                    _scopeEid.SetTextColor(Resources.GetColor(Resource.Color.textSubHeading));
                    _scopeEid.Checked = false;
                }

                if (ViewModel.Scope == LookupScope.AhbId)
                {
                    _layoutAhbId.Visibility = ViewStates.Visible;
                    _scopeAhbId.SetTextColor(Resources.GetColor(Resource.Color.textPrimary));
                    _scopeAhbId.Checked = true;
                    if (showRecentAnimals)
                    {
                        _ahbIdPrefix.RequestFocus();
                        ShowKeyboard();
                    }
                }
                else
                {
                    _layoutAhbId.Visibility = ViewStates.Gone;
                    _scopeAhbId.SetTextColor(Resources.GetColor(Resource.Color.textSubHeading));
                    _scopeAhbId.Checked = false;
                }
                _ignoreCheckedChanged = false;
            });
        }

        private void ResetEditTexts()
        {
            // Writes the view model's defaults into the fields under _binding, so the handlers
            // don't write them back or auto-advance.
            _binding = true;
            ViewModel.SetDefaults(true, false);
            _activity.SafeRunOnUiThread(() =>
            {
                _tag.Text = ViewModel.CowNumber;
                _birthIdPrefix.Text = ViewModel.BirthIDParticipantCode;
                _birthIdSequence.Text = ViewModel.BirthIDSequenceNumber;
                _birthIdYear.Text = ViewModel.BirthIDYear;
                _eid.Text = ViewModel.Eid;
                _ahbIdPrefix.Text = ViewModel.AhbIDHerdCode;
                _ahbIdSequence.Text = ViewModel.AhbIDSequenceNumber;
                _ahbIdYear.Text = ViewModel.AhbIDYear;
            });
            _binding = false;
        }

        public override bool OnBackPressed()
        {
            // Back from the recent panel returns to the tiles, rebinds and consumes the press.
            // From the tiles it returns false and leaves the press unhandled.
            if (showRecentAnimals)
            {
                ShowTiles();
                Bind();

                return true;
            }

            return false;
        }

        private void HideKeyboard()
        {
            // Hides the keyboard using the window token of whatever view has focus, which is null
            // when nothing is focused.
            var imm = (global::Android.Views.InputMethods.InputMethodManager)_activity.GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(_activity.CurrentFocus?.WindowToken, global::Android.Views.InputMethods.HideSoftInputFlags.None);
        }

        private void ShowKeyboard()
        {
            var imm = (global::Android.Views.InputMethods.InputMethodManager)_activity.GetSystemService(Context.InputMethodService);
            // Asks for the keyboard on the focused view with the Implicit flag.
            imm.ShowSoftInput(_activity.CurrentFocus, global::Android.Views.InputMethods.ShowFlags.Implicit);
        }

        public void ShowKeyboardAfterDelay()
        {
            // Uses the same 100 ms delayed, re-checked keyboard request as Bind.
            new Handler().PostDelayed(() =>
            {
                _activity?.SafeRunOnUiThread(() =>
                {
                    if (showRecentAnimals)
                        ShowKeyboard();
                });
            }, 100);
        }
    }
}
