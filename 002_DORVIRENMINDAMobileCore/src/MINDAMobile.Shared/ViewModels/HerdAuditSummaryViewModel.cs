/*
 * Builds the summary screen for the herd audit held in the shared ApplicationSession: it loads
 * herd and group animal caches on demand, sorts the audit's non-deleted memberships into per-state
 * lists, and turns their counts into breakdown rows. ReloadSummaryDataFromSession must run before
 * the breakdown, the emailing, the breakdown selection or finishing, because those read the lists
 * it fills. Finishing, discarding and deleting update the session flags and hand storage writes to
 * DataContext, some on a thread-pool thread. The email path writes CSV files to disk and returns
 * their paths, so the caller can send them and then remove them with DeleteCSVAttachments.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using System.Text.RegularExpressions;
using static DORVIREN.MINDAMobile.Core.Services.TroubleshootingSupportService;

namespace DORVIREN.MINDAMobile.Core.ViewModels;

public class HerdAuditSummaryViewModel
{
    private DataContext _dataContext;
    private ApplicationSettings _settings;
    private ApplicationSession _session;

    /// <summary>
    /// Replaced with a new list on every reload rather than cleared, so a list obtained earlier
    /// keeps its old rows; the email table and text rows follow its order.
    /// </summary>
    public List<HerdAuditAggregateModel> HerdAuditBreakdown = new();

    /// <summary>
    /// A single shared instance, unlike DeleteConfirmationDialog and HerdAuditEmailErrorDialog,
    /// which build a new object on every read.
    /// </summary>
    public readonly DialogContent DiscardDialog = new()
    {
        Title = "Discard changes",
        Message = "Are you sure you want to discard the changes you have made?",
        PositiveButtonText = "Discard",
        NegativeButtonText = "Cancel",
        Destructive = true
    };

    public HerdAuditSummaryViewModel(DataContext dataContext, ApplicationSettings settings, ApplicationSession session)
    {
        _dataContext = dataContext;
        _settings = settings;
        _session = session;
    }

    /// <summary>
    /// Read from the session on every access, so it is null after FinishAudit clears
    /// CurrentHerdAudit and members that dereference it must not be used after that.
    /// </summary>
    public HerdAuditWithMembership HerdAudit => _session.CurrentHerdAudit;

    public bool IsDirty
    {
        get;
        private set;
    }

    public string Title => "Summary";

    public string NameLabel => "Name";

    public string? NameDisplay => HerdAudit?.Name;

    /// <summary>
    /// Dereferences CurrentHerdAudit without a null check, so a current audit must be set; an audit
    /// is treated as whole-herd when no group is selected or when the group name is exactly "Whole
    /// herd".
    /// </summary>
    public bool IsNotWholeHerd => _session.CurrentHerdAudit.SelectedGroupId.HasValue && _session.CurrentHerdAudit.GroupName != "Whole herd";

    private string HerdAuditGroupName => IsNotWholeHerd ? _session.CurrentHerdAudit.GroupName : "Whole herd";

    /// <summary>
    /// For a group audit this counts the group cache, which is an empty new list until
    /// ReloadSummaryDataFromSession has filled the session group cache.
    /// </summary>
    private int AnimalCount => !IsNotWholeHerd ? _session.CurrentHerdAuditDataCache.Count : CurrentSelectedHerdAuditGroup.Count;

    private string AnimalCountDisplay => $"{AnimalCount} {(AnimalCount == 1 ? "animal" : "animals")}";

    public string? GroupNameDisplayLabel => HerdAuditGroupName + " - " + AnimalCountDisplay;

    /// <summary>
    /// Returns a fresh empty list for whole-herd audits, so its Count is 0 there rather than the
    /// herd size.
    /// </summary>
    private List<AnimalWithIds> CurrentSelectedHerdAuditGroup => IsNotWholeHerd ? _session.CurrentHerdAuditSelectedGroupDataCache : new List<AnimalWithIds>();

    public string DeleteLabel => "Delete this herd audit";

    public string AddAnotherLabel => "Add another animal";

    public string EmailLabel => "Email herd audit";

    public bool ResumedFromLandingPage => _session.HerdAuditResumed;

    /// <summary>
    /// Recomputed on every read by walking both membership lists, so binding to it repeatedly
    /// repeats that work.
    /// </summary>
    public bool ShouldShowDiscard => HasResumedHerdAuditChanged();

    /// <summary>
    /// Soft-deleted memberships stay in the list and are excluded here; a deleted and re-added
    /// animal counts only once.
    /// </summary>
    public int HerdAuditAnimalCount => HerdAudit.Animals.Where(x => !x.Deleted).Count();

    /// <summary>
    /// The four state lists stay null until ReloadSummaryDataFromSession runs, and the breakdown,
    /// the CSV files and FinishAudit read them as they were at the last reload.
    /// </summary>
    private List<HerdAuditMembership> _matchedAnimals { get; set; }

    private List<HerdAuditMembership> _mismatchedAnimals { get; set; }

    private List<HerdAuditMembership> _notFoundAnimals { get; set; }

    private List<HerdAuditMembership> _notInGroupAnimals { get; set; }


    public void TrackSummaryEdit(string fieldEdited)
    {
        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"Summary edit", fieldEdited);
    }

    public void TrackSummaryBreakdown(string fieldSelected)
    {
        // The selected label is lower-cased into the event text, for example "Matched" is logged
        // as "View matched from summary".
        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"Breakdown", $"View {fieldSelected.ToLower()} from summary");
    }

    /// <summary>
    /// Rebuilds the summary counts from the session, filling the caches first because the
    /// not-in-audit count needs the herd or group size.
    /// </summary>
    public void ReloadSummaryDataFromSession()
    {
        HerdAuditBreakdown = new List<HerdAuditAggregateModel>();

        // Loaded only when absent, so a cache that is already set is reused even if storage
        // changed after it was loaded.
        if (_session.CurrentHerdAuditDataCache == null)
        {
            //Reload the herd data and membership
            _session.CurrentHerdAuditDataCache = _dataContext.Animals.GetWithIdsForHerd(_session.CurrentHerd.AnimalGroupBPNumber);
        }

        // The group cache is resolved in two steps, the group's animals first and then their
        // identifiers, and is loaded only for group audits.
        if (IsNotWholeHerd && _session.CurrentHerdAuditSelectedGroupDataCache == null)
        {
            var animals = _dataContext.Groups.GetAnimals(_session.CurrentHerdAudit.SelectedGroupId.Value, _session.CurrentHerd.AnimalGroupBPNumber);

            _session.CurrentHerdAuditSelectedGroupDataCache = _dataContext.Animals.GetWithIds(animals);
        }
        // With no current audit or no membership list, every state list is empty and every
        // breakdown row count is 0, apart from the not-in-audit row.
        if (_session.CurrentHerdAudit != null && _session.CurrentHerdAudit.Animals != null)
        {
            _matchedAnimals = _session.CurrentHerdAudit.Animals.Where(x => !x.Deleted && x.HerdAuditAnimalState == HerdAuditAnimalState.Matched).ToList();
            _mismatchedAnimals = _session.CurrentHerdAudit.Animals.Where(x => !x.Deleted && x.HerdAuditAnimalState == HerdAuditAnimalState.Mismatched).ToList();
            _notFoundAnimals = _session.CurrentHerdAudit.Animals.Where(x => !x.Deleted && x.HerdAuditAnimalState == HerdAuditAnimalState.NotFound).ToList();
            _notInGroupAnimals = _session.CurrentHerdAudit.Animals.Where(x => !x.Deleted && x.HerdAuditAnimalState == HerdAuditAnimalState.NotInGroup).ToList();
        }
        else
        {
            _matchedAnimals = new List<HerdAuditMembership>();
            _mismatchedAnimals = new List<HerdAuditMembership>();
            _notFoundAnimals = new List<HerdAuditMembership>();
            _notInGroupAnimals = new List<HerdAuditMembership>();
        }

        // Rows are added in a fixed order, Matched, Mismatched, ID not found, then Not in group
        // for group audits only, then Not in audit.
        HerdAuditBreakdown.Add(new HerdAuditAggregateModel()
        {
            AnimalCount = _matchedAnimals.Count,
            State = HerdAuditAnimalState.Matched,
            HerdAuditStateDisplay = HerdAuditAnimalState.Matched.Description()
        });

        HerdAuditBreakdown.Add(new HerdAuditAggregateModel()
        {
            AnimalCount = _mismatchedAnimals.Count,
            State = HerdAuditAnimalState.Mismatched,
            HerdAuditStateDisplay = HerdAuditAnimalState.Mismatched.Description()
        });

        // This row uses a fixed label instead of the enum description, so SetBreakdownItemState
        // may title the breakdown differently for the same state.
        HerdAuditBreakdown.Add(new HerdAuditAggregateModel()
        {
            AnimalCount = _notFoundAnimals.Count,
            State = HerdAuditAnimalState.NotFound,
            HerdAuditStateDisplay = "ID not found"
        });

        if (IsNotWholeHerd)
        {
            HerdAuditBreakdown.Add(new HerdAuditAggregateModel()
            {
                AnimalCount = _notInGroupAnimals.Count,
                State = HerdAuditAnimalState.NotInGroup,
                HerdAuditStateDisplay = "Not in group"
            });
        }

        // Only matched and mismatched animals are animals on record, so only they are subtracted;
        // for example a group of 50 with 30 matched and 5 mismatched gives 50 - 35 = 15 not in
        // audit.
        var notInAuditCount = (IsNotWholeHerd ? CurrentSelectedHerdAuditGroup.Count : _session.CurrentHerdAuditDataCache.Count) - (_matchedAnimals.Count + _mismatchedAnimals.Count);

        HerdAuditBreakdown.Add(new HerdAuditAggregateModel()
        {
            AnimalCount = notInAuditCount,
            State = HerdAuditAnimalState.NotInAudit,
            HerdAuditStateDisplay = HerdAuditAnimalState.NotInAudit.Description()
        });
    }


    /// <summary>
    /// Restores the stored audit to the snapshot taken when it was resumed, using the original
    /// membership set.
    /// </summary>
    public void DiscardChanges()
    {
        // The restore runs on a pool thread, so this method returns before storage is rewritten,
        // and HerdAudit is read from the session only when the work item runs.
        ThreadPool.QueueUserWorkItem(w =>
        {
            /* Given the Herd Audit to be un-edited, remove all the
            * existing animal memberships and overwrite it with the
            * original animal memberships.
            */
            _dataContext.HerdAudits
                .DiscardEditedHerdAudit(HerdAudit.Id, _session.OriginalHerdAudit, HerdAudit.AnimalGroupBPNumber);
        });

        //user has discarded changes. Set resumed to false so that if they modify again, it will revert to original values.
        _session.HerdAuditResumed = false;
    }

    /// <summary>
    /// Reports whether a resumed audit differs from its snapshot; a differing audit timestamp is
    /// enough, otherwise each non-deleted membership is compared by Id and timestamp.
    /// </summary>
    private bool HasResumedHerdAuditChanged()
    {
        if (!ResumedFromLandingPage || _session.OriginalHerdAudit == null)
        {
            return false;
        }
        if (HerdAudit.LastModifiedDate != _session.OriginalHerdAudit.LastModifiedDate)
        {
            return true;
        }

        // Original memberships are split into a Matched bucket and a bucket for every other state,
        // so a membership that changes bucket counts as a change.
        var oldMatchedMemberships = new Dictionary<Guid, DateTime>();
        var oldNotInAuditMembership = new Dictionary<Guid, DateTime>();

        foreach (var membership in _session.OriginalHerdAudit.Animals)
        {
            if (!membership.Deleted)
            {
                if (membership.HerdAuditAnimalState == HerdAuditAnimalState.Matched)
                {
                    // Dictionary.Add throws ArgumentException if two non-deleted original
                    // memberships share an Id.
                    oldMatchedMemberships.Add(membership.Id, membership.LastModifiedDate);
                }
                else
                {
                    oldNotInAuditMembership.Add(membership.Id, membership.LastModifiedDate);
                }
            }
        }

        foreach (var membership in HerdAudit.Animals)
        {
            if (!membership.Deleted)
            {
                if (membership.HerdAuditAnimalState == HerdAuditAnimalState.Matched)
                {
                    // A current membership counts as unchanged only if the same bucket holds its
                    // Id with an equal timestamp, and it is then removed so that leftovers can be
                    // detected.
                    if (oldMatchedMemberships.ContainsKey(membership.Id) && oldMatchedMemberships[membership.Id] == membership.LastModifiedDate)
                    {
                        oldMatchedMemberships.Remove(membership.Id);
                    }
                    else
                    {
                        // For example, a membership that moved from Mismatched to Matched is
                        // absent from the Matched bucket and ends the check with true.
                        return true;
                    }
                }
                else
                {
                    if (oldNotInAuditMembership.ContainsKey(membership.Id) && oldNotInAuditMembership[membership.Id] == membership.LastModifiedDate)
                    {
                        oldNotInAuditMembership.Remove(membership.Id);
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }

        // Original entries left over have no current non-deleted counterpart, meaning the
        // membership was deleted or removed.
        if (oldMatchedMemberships.Count > 0 || oldNotInAuditMembership.Count > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Publishes the list for the chosen state to the session for the breakdown screen; it hands
    /// over the same list object, and for NotInAudit or any other state it publishes null.
    /// </summary>
    public void SetBreakdownItemState(HerdAuditAnimalState state)
    {
        switch (state)
        {
            case HerdAuditAnimalState.Matched:
                _session.CurrentHerdAuditBreakdownAnimals = _matchedAnimals;
                break;
            case HerdAuditAnimalState.Mismatched:
                _session.CurrentHerdAuditBreakdownAnimals = _mismatchedAnimals;
                break;
            case HerdAuditAnimalState.NotFound:
                _session.CurrentHerdAuditBreakdownAnimals = _notFoundAnimals;
                break;
            case HerdAuditAnimalState.NotInGroup:
                _session.CurrentHerdAuditBreakdownAnimals = _notInGroupAnimals;
                break;
            default:
                _session.CurrentHerdAuditBreakdownAnimals = null;
                break;
        }

        // The title comes from the enum description, so for NotFound it is not the "ID not found"
        // label shown in the breakdown.
        _session.HerdAuditBreakdownTitle = state.Description();

        TrackSummaryBreakdown(state.Description());
    }

    /// <summary>
    /// Marks the audit ready for upload, logs percentage figures built from the last reload, and
    /// finally clears the current audit from the session.
    /// </summary>
    public void FinishAudit()
    {
        // Taken before the in-memory status is overwritten, so the storage write is queued only
        // when the status actually changes.
        bool herdAuditStatusChanged = HerdAudit.Status != HerdAuditStatus.ReadyForUpload;

        HerdAudit.Status = HerdAuditStatus.ReadyForUpload;
        // Captured as a local because CurrentHerdAudit is set to null at the end of this method,
        // possibly before the queued work runs.
        var herdAuditId = HerdAudit.Id;

        ThreadPool.QueueUserWorkItem(w =>
        {
            if (herdAuditStatusChanged)
            {
                // The herd number is read from the session when the work item runs, not when it is
                // queued.
                _dataContext.HerdAudits.SetStatus(herdAuditId, _session.CurrentHerd.AnimalGroupBPNumber, HerdAuditStatus.ReadyForUpload);
            }

        });

        _session.HerdAuditResumed = false;

        // Counts scanned animals on record from the last reload, while the next line counts every
        // membership flagged Scanned, deleted ones included.
        var totalScanned = _matchedAnimals.Count + _mismatchedAnimals.Count;

        var totalScannedAnimalCount = _session.CurrentHerdAudit.Animals.Where(x => x.Scanned).Count();

        // Based on the group cache only, so it is 0 whenever that cache is null, and each
        // percentage that divides by it then becomes "0".
        var totalAnimals = _session.CurrentHerdAuditSelectedGroupDataCache == null ? 0 : _session.CurrentHerdAuditSelectedGroupDataCache.Count();
        var totalAnimalsWithNotFound = totalAnimals + _notFoundAnimals.Count;

        // All the divisions are integer divisions, so the value passed in is already a whole
        // number; for example 40 animals with 30 scanned gives (10 * 100) / 40 = 25, and 2 of 3
        // gives 200 / 3 = 66.
        var percentNotInAudit = totalAnimals > 0 ?
                PercentageDisplay(((totalAnimals - totalScanned) * 100) / totalAnimals) :
                "0";

        var percentNotFound = totalAnimalsWithNotFound > 0 ?
                PercentageDisplay((_notFoundAnimals.Count * 100) / totalAnimalsWithNotFound) :
                "0";

        var percentScanned = HerdAuditAnimalCount > 0 ?
                PercentageDisplay((totalScannedAnimalCount * 100) / HerdAuditAnimalCount) :
                "0";

        var percentMatched = totalScanned > 0 ?
            PercentageDisplay((_matchedAnimals.Count * 100) / totalScanned) :
            "0";

        var percentMismatched = totalScanned > 0 ?
            PercentageDisplay((_mismatchedAnimals.Count * 100) / totalScanned) :
            "0";


        // The introduction setting is written back only while it is still enabled for this device.
        if (_settings.GetShowHerdAuditIntroductionForDevice())
        {
            _settings.SetShowHerdAuditIntroductionForDevice(_session.ShouldShowHerdAuditIntroduction, true);
        }

        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"Finished - Percent Matched", percentMatched);
        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"Finished - Percent Mismatched", percentMismatched);
        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"Finished - Percent Scanned", percentScanned);
        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"Finished - Percent not in audit", percentNotInAudit);
        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"Finished - Percent unknown ID", percentNotFound);

        // Must stay last, because every line above reads the current audit through HerdAudit or
        // the session.
        _session.CurrentHerdAudit = null;
    }

    /// <summary>
    /// Rounds to two decimal places, with halves going away from zero, and formats the value using
    /// the current culture.
    /// </summary>
    private string PercentageDisplay(double percentage)
    {
        var rounded = Math.Round(percentage, 2, MidpointRounding.AwayFromZero);
        return $"{rounded}";
    }

    public void DeleteAudit()
    {
        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"Deleted herd audit from summary", HerdAuditAnimalCount.ToString());
        // Unlike finishing or discarding, this storage call runs synchronously on the caller's
        // thread, and passes the user ID with the deleted flag.
        _dataContext.HerdAudits.SetHerdAuditDeleted(HerdAudit.Id, _settings.UserID, true);

        _session.HerdAuditResumed = false;
        _session.CurrentEventBatch = null;
    }

    public void LogContinueAuditClick()
    {
        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"Create continue audit");
    }

    public void LogResumeAuditClick()
    {
        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"Resume continue audit");
    }

    public void LogEditNameClick()
    {
        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"Rename audit");
    }

    /// <summary>
    /// Needs a prior reload, because both bodies render HerdAuditBreakdown and the attachments use
    /// the state lists; calling it writes CSV files that remain on disk until DeleteCSVAttachments
    /// is given the returned dictionary.
    /// </summary>
    public HtmlEmailWithAttachmentsDraft CreateHerdAuditEmail()
    {
        // Name, description and breakdown text are placed into the HTML as they are, and the
        // creation time is local time.
        string htmlBody = $@"<!DOCTYPE html><html><body>
    <b>Below is an overview of animals that have been scanned in the MINDA App. Included are CSV attachments of the scanned animals from the MINDA app.</b>
<br>
<p><strong>Name: </strong>{HerdAudit.Name}</p>
<p><strong>Description: </strong>{HerdAudit.Description}</p>
<br>
  <container style='align-items:left; margin-left:20px'>
	<table style='border:1px solid black; border-collapse:collapse;'>	 
	   <tr> 
		 <th style='border:1px solid black; border-collapse:collapse; padding:10px; text-align:left';>Results</th>
		  <th style='border:1px solid black; border-collapse:collapse; padding:10px; text-align:right'>Animal count</th>
		</tr>
        {BuildHerdAuditBreakDownRows()}
	</table>
</container>
<br>
<p>Email created on {DateTime.Now}</p>
<p>CSV's attached</p>
</body></html>";

        string plainBody =
$@"Below is an overview of animals that have been scanned in the MINDA App. Included are CSV attachments of the scanned animals from the MINDA app.

Name: {HerdAudit.Name}
Description: {HerdAudit.Description}

Results - Animal count
{BuildAnimalCountResultRows()}

Email created on {DateTime.Now}

CSV's attached";

        var attachments = CreateCSVAttachments();

        TroubleshootingSupportService.Instance
           .RecordEvent(EventCategory.HerdAudit, "Email", $"clicked");

        return new HtmlEmailWithAttachmentsDraft()
        {
            Subject = HerdAudit.Name,
            Body = plainBody,
            HtmlBody = htmlBody,
            FileAttachments = attachments
        };
    }


    /// <summary>
    /// Starts from null, so an empty breakdown yields null, which the interpolated body renders as
    /// nothing; each row begins with a line break and tabs.
    /// </summary>
    private string BuildAnimalCountResultRows()
    {
        string plainTextRow = null;
        foreach (var item in HerdAuditBreakdown)
        {
            plainTextRow += $@"
					{item.HerdAuditStateDisplay} - {item.AnimalCount}";

        }

        return plainTextRow;
    }

    /// <summary>
    /// Builds one bordered table row for each breakdown item in list order, and returns null when
    /// there are none.
    /// </summary>
    private string BuildHerdAuditBreakDownRows()
    {
        string? tableRow = null;
        foreach (var item in HerdAuditBreakdown)
        {
            tableRow += $@"
					<tr>
						<td style='border:1px solid black; border-collapse:collapse; padding:10px'>{item.HerdAuditStateDisplay}</td>
						<td style='border:1px solid black; border-collapse:collapse; text-align:right; padding:10px'>{item.AnimalCount}</td>
					</tr>";

        }

        return tableRow;
    }

    /// <summary>
    /// Writes one CSV file per result category to a shared folder and returns a map of file name to
    /// full path.
    /// </summary>
    private Dictionary<string, string> CreateCSVAttachments()
    {
        const string NumberWordExpression = "[^A-Za-z0-9_. ]+";
        var csvDictionary = new Dictionary<string, string>();

        var emailHelper = IoC.Get<EmailHelper>();
        // The helper's directory override wins when set; otherwise the user's Documents folder is
        // used.
        var specialFolder = emailHelper.DatabaseZipDirectoryOverride ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        // Each run of characters other than letters, digits, underscore, dot or space becomes one
        // hyphen, so "North Paddock #2/3" gives "North Paddock -2-3".
        string attachmentStarterName = Regex.Replace(HerdAudit.Name.Trim(), NumberWordExpression, "-");

        // Group audits compare against the group cache and whole-herd audits against the herd
        // cache, matching how the not-in-audit count is computed.
        var herdAuditAnimalCaches = IsNotWholeHerd ? _session.CurrentHerdAuditSelectedGroupDataCache : _session.CurrentHerdAuditDataCache;

        // An animal is not in the audit when no non-deleted membership has its AnimalKey; this
        // scans every membership for every cached animal, then sorts by tag number, falling back
        // to lifetime ID.
        var orderedNotInAuditAnimals = herdAuditAnimalCaches
            .Where(x => !HerdAudit.Animals.Any(a => !a.Deleted && a.AnimalKey == x.AnimalKey)).ToList()
            .OrderBy(x => x.PrimaryIdentifier ?? x.SecondaryIdentifier, new DomainHelper.IdComparer()).ToList();

        string notInvAuditFileName = $"{attachmentStarterName}-not-in-audit.csv";

        var notInAuditPath = Path.Combine(specialFolder, notInvAuditFileName);

        // StreamWriter replaces any existing file of the same name, so a second email for an
        // identically named audit reuses the same paths.
        using (var writer = new StreamWriter(notInAuditPath))
        {
            writer.WriteLine(string.Join(",", "Tag number on record", "Lifetime ID on record"));

            foreach (var animal in orderedNotInAuditAnimals)
            {
                writer.WriteLine(
                    string.Join(",", animal.PrimaryIdentifier, animal.SecondaryIdentifier)
                );
            }
            writer.Flush();
            writer.Close();
        }

        // Keys are file names that differ only by suffix, so Add does not collide within one call.
        csvDictionary.Add(notInvAuditFileName, notInAuditPath);

        // NOT FOUND
        string notFoundFileName = $"{attachmentStarterName}-not-found.csv";

        // Put the full path back together.
        var notFoundPath = Path.Combine(specialFolder, notFoundFileName);

        using (var writer = new StreamWriter(notFoundPath))
        {
            writer.WriteLine(string.Join(",", "ID entered", "Note"));

            // Sorted with the default string ordering of the entered IDs, not the ID comparer used
            // for the other files.
            var orderedNotFoundAnimals = _notFoundAnimals.OrderBy(x => x.HerdAuditEnteredId).ToList();

            foreach (var notFound in orderedNotFoundAnimals)
            {
                // Runs of line breaks and commas become "; " so the note stays in one CSV field on
                // one line; for example "left ear,\r\ntorn" becomes "left ear; torn".
                var replaceWithSemicolon = !string.IsNullOrWhiteSpace(notFound.HerdAuditNote) ? Regex.Replace(notFound.HerdAuditNote.Trim(), "(\n|\r|,)+", "; ") : string.Empty;
                writer.WriteLine(string.Join(",", notFound.HerdAuditEnteredId, replaceWithSemicolon));

            }
            writer.Flush();
            writer.Close();
        }

        csvDictionary.Add(notFoundFileName, notFoundPath);

        WriteToCSVStream("matched", csvDictionary, specialFolder, attachmentStarterName, herdAuditAnimalCaches, _matchedAnimals);
        WriteToCSVStream("mismatched", csvDictionary, specialFolder, attachmentStarterName, herdAuditAnimalCaches, _mismatchedAnimals);
        if (IsNotWholeHerd)
        {
            // Animals outside the group are not in the group cache, so this file looks them up in
            // the whole-herd cache instead.
            WriteToCSVStream("not-in-group", csvDictionary, specialFolder, attachmentStarterName, _session.CurrentHerdAuditDataCache, _notInGroupAnimals);
        }
        return csvDictionary;
    }

    /// <summary>
    /// Writes one CSV of memberships joined to their on-record identifiers and adds its name and
    /// path to the shared dictionary.
    /// </summary>
    private void WriteToCSVStream(
        string filename,
        Dictionary<string, string> csvDictionary,
        string specialFolder,
        string attachmentStarter,
        List<AnimalWithIds> herdAuditAnimalCache,
        List<HerdAuditMembership> herdAuditMemberShipAnimals)
    {
        var csvFileNameMatch = $"{attachmentStarter}-{filename}.csv";
        var matchPath = Path.Combine(specialFolder, csvFileNameMatch);

        using (var writer = new StreamWriter(matchPath))
        {
            writer.WriteLine(string.Join(",", "Tag number on record", "Lifetime ID on record", "Note"));

            List<HerdAuditAnimalModel> membershipAnimals = new List<HerdAuditAnimalModel>();
            foreach (var item in herdAuditMemberShipAnimals)
            {
                // A membership whose AnimalKey is not in the given cache is left out of the file;
                // each lookup is a linear search.
                var animal = herdAuditAnimalCache.Where(x => x.AnimalKey == item.AnimalKey).FirstOrDefault();

                if (animal != null)
                {
                    var animalModelHerdAudit = new HerdAuditAnimalModel(animal, item);

                    membershipAnimals.Add(animalModelHerdAudit);
                }
            }

            // Same ordering as the not-in-audit file, tag number first and lifetime ID when the
            // tag is null, compared with the ID comparer.
            var animalismatchList = membershipAnimals.OrderBy(x => x.PrimaryIdentifier ?? x.SecondaryIdentifier, new DomainHelper.IdComparer()).ToList();

            foreach (var animal in animalismatchList)
            {
                var replaceWithSemicolon = !string.IsNullOrWhiteSpace(animal.HerdAuditNote) ? Regex.Replace(animal.HerdAuditNote.Trim(), "(\n|\r|,)+", "; ") : string.Empty;
                writer.WriteLine(
                    string.Join(",", animal.PrimaryIdentifier, animal.SecondaryIdentifier, replaceWithSemicolon)
                );
            }
            writer.Flush();
            writer.Close();
        }



        csvDictionary.Add(csvFileNameMatch, matchPath);
    }

    /// <summary>
    /// Removes the files listed in the map; an exception stops the loop, leaving later files in
    /// place, and is logged rather than rethrown.
    /// </summary>
    public void DeleteCSVAttachments(Dictionary<string, string> fileAttachments)
    {
        try
        {
            foreach (var file in fileAttachments)
            {
                if (File.Exists(file.Value))
                {
                    File.Delete(file.Value);
                }
            }
        }
        catch (IOException e)
        {
            LogHelper.Error(nameof(HerdAuditSummaryViewModel), new Exception("Input/Output error deleting CSV attachments", e));
        }
        catch (Exception e)
        {
            LogHelper.Error(nameof(HerdAuditSummaryViewModel), new Exception("Unknown error deleting CSV attachments", e));
        }
    }

    public DialogContent DeleteConfirmationDialog => new()
    {
        Title = "Delete audit",
        Message = "Are you sure you want to delete this herd audit?",
        PositiveButtonText = "Delete",
        NegativeButtonText = "Cancel",
        Destructive = true
    };

    /// <summary>
    /// Only a negative button is set, so the dialog can only be dismissed.
    /// </summary>
    public DialogContent HerdAuditEmailErrorDialog => new()
    {
        Title = "Send a herd audit",
        Message = "You will need to set up mail on this device to be able to send a herd audit email.",
        NegativeButtonText = "Cancel"
    };
}
