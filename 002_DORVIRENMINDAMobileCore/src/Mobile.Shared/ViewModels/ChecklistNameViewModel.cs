/*
 * Backs a screen where the user names and describes an animal checklist for the current herd. It
 * either creates a new checklist or edits the one held in the shared ApplicationSession.
 * LoadChecklist copies the session checklist's name and description into the editable properties.
 * CheckName then validates them, and GetDialogForResult turns a failed result into one of the
 * prepared dialogs. CreateOrUpdateChecklist writes the values back and keeps the session pointing
 * at the saved checklist, while DeleteChecklist removes it and clears the session.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class ChecklistNameViewModel
    {
        public string ChecklistName { get; set; } = string.Empty;
        public string ChecklistDescription { get; set; } = string.Empty;

        public int MaxNameLength => 30;
        public int MaxDescriptionLength => 60;

        /// <summary>
        /// An empty description passes. The name must be 1 to 30 characters, so a 31-character name
        /// makes this false.
        /// </summary>
        public bool CanNext => ChecklistName.Length >= _minNameLength && ChecklistName.Length <= MaxNameLength
            && ChecklistDescription.Length <= MaxDescriptionLength;

        /// <summary>
        /// Reads the session checklist without a null check, so it is only consulted once one is
        /// set, as CreateOrUpdateChecklist does.
        /// </summary>
        public bool HasChanges => _session.CurrentChecklist.Name != ChecklistName ||
            _session.CurrentChecklist.Description != ChecklistDescription;

        public bool ShowDiscardDialog => _session.CurrentChecklist != null;
        /// <summary>
        /// Once a checklist exists in the session, going back means deleting it, so the button
        /// reads Delete and the discard dialog applies.
        /// </summary>
        public string BackButtonText => ShowDiscardDialog ? "Delete" : "Back";
        public string DoneText => "Done";

        private const int _minNameLength = 1;

        private DataContext _dataContext;
        private ApplicationSettings _settings;
        /// <summary>
        /// Resolved from the IoC container on every access, so each read sees whatever session
        /// object is currently registered.
        /// </summary>
        private ApplicationSession _session => IoC.Get<ApplicationSession>();

        public readonly DialogContent AlreadyExistsDialog = new DialogContent
        {
            Title = "Already exists",
            Message = "There is already a checklist with this name for the herd.",
            PositiveButtonText = "OK"
        };

        public readonly DialogContent InsufficientLengthDialog = new DialogContent
        {
            Title = "Invalid name",
            Message = $"Checklist names must be at least {_minNameLength} character{ (_minNameLength == 1 || _minNameLength == -1 ? "" : "s")}.",
            PositiveButtonText = "OK"
        };

        public readonly DialogContent DiscardDialog = new DialogContent
        {
            Title = "Delete checklist",
            Message = "Are you sure you want to delete this new checklist?",
            NegativeButtonText = "Cancel",
            PositiveButtonText = "Delete",
            Destructive = true
        };

        public ChecklistNameViewModel(DataContext dataContext, ApplicationSettings settings)
        {
            _dataContext = dataContext;
            _settings = settings;
        }

        public void LoadChecklist()
        {
            // With no session checklist both fields become empty strings, so the Length checks
            // elsewhere never see null.
            ChecklistName = _session.CurrentChecklist?.Name ?? string.Empty;
            ChecklistDescription = _session.CurrentChecklist?.Description ?? string.Empty;
        }

        public void CreateOrUpdateChecklist()
        {
            if (_session.CurrentChecklist != null)
            {
                // Nothing is written when the values are unchanged, so the stamps and the status
                // stay as they were.
                if (HasChanges)
                {
                    // One timestamp is shared by the name/description stamps and the general
                    // modification stamps so they match exactly.
                    var now = DateTime.Now;
                    _session.CurrentChecklist.Name = ChecklistName;
                    _session.CurrentChecklist.Description = ChecklistDescription;
                    _session.CurrentChecklist.LastNameDescriptionChangedByUserId = _settings.UserID;
                    _session.CurrentChecklist.LastNameDescriptionChangedDate = now;
                    _session.CurrentChecklist.LastModifiedByUserId = _settings.UserID;
                    _session.CurrentChecklist.LastModifiedDate = now;
                    // Any edit puts the checklist back into Editing status.
                    _session.CurrentChecklist.Status = ChecklistStatus.Editing;

                    _dataContext.Checklists.Update(_session.CurrentChecklist);
                }
            }
            else
            {
                // A new checklist gets a fresh Guid, the Animal type and the current herd's
                // number, and the created and modified stamps all share one timestamp.
                var now = DateTime.Now;
                var checklist = new Checklist
                {
                    Id = Guid.NewGuid(),
                    Name = ChecklistName,
                    Description = ChecklistDescription,
                    Status = ChecklistStatus.Editing,
                    Type = ChecklistType.Animal,
                    AnimalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber,
                    CreatedByUserId = _settings.UserID,
                    CreatedDate = now,
                    LastNameDescriptionChangedByUserId = _settings.UserID,
                    LastNameDescriptionChangedDate = now,
                    LastModifiedByUserId = _settings.UserID,
                    LastModifiedDate = now,
                };

                _dataContext.Checklists.Add(checklist);

                // Storing the new checklist with an empty membership list means a second call
                // takes the update path instead of adding a duplicate, and ShowDiscardDialog turns
                // true.
                _session.CurrentChecklist = new ChecklistWithChecklistMembership(checklist, new List<ChecklistMembership>());
            }
        }

        public void DeleteChecklist()
        {
            if (_session.CurrentChecklist != null)
            {
                LogHelper.Info("Checklists", "User deleted checklist from dialog");
                // Deletion is keyed by herd number and checklist id. Clearing the session
                // afterwards sends the next save down the create path.
                _dataContext.Checklists.Delete(_session.CurrentHerd.AnimalGroupBPNumber, _session.CurrentChecklist.Id);
                _session.CurrentChecklist = null;
            }
        }

        public ChecklistNameResult CheckName()
        {
            // The length check comes first, so an empty name never triggers a database lookup.
            if (ChecklistName.Length < _minNameLength)
                return ChecklistNameResult.InsufficientLength;

            var otherChecklist = _dataContext.Checklists.GetByNameType(ChecklistName, ChecklistType.Animal, _session.CurrentHerd.AnimalGroupBPNumber);
            if (otherChecklist != null)
            {
                // A match with the same id is the checklist being edited, so keeping its own name
                // is Valid. With no session checklist, any match is a conflict.
                if (_session.CurrentChecklist == null || otherChecklist.Id != _session.CurrentChecklist.Id)
                    return ChecklistNameResult.AlreadyExists;
            }

            return ChecklistNameResult.Valid;
        }

        public DialogContent GetDialogForResult(ChecklistNameResult result)
        {
            switch (result)
            {
                case ChecklistNameResult.AlreadyExists:
                    return AlreadyExistsDialog;
                case ChecklistNameResult.InsufficientLength:
                    return InsufficientLengthDialog;
                // Valid, or any other value, yields null, meaning no dialog is shown.
                default:
                    return null;
            }
        }

        public void EditAnalytics()
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Checklists, "Edited name or description");
        }

        public enum ChecklistNameResult
        {
            AlreadyExists = 0,
            InsufficientLength,
            Valid
        }
    }
}
