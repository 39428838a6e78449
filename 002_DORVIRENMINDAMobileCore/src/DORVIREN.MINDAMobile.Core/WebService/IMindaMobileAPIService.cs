/*
 * Declares the client contract through which the app reads herd, group, reference and holding-pen
 * data and sends events, groups, checklists, tags, notes and audits. Apart from SignOut, every
 * member returns a Task. Most reads take an animalGroupBPNumber string, and writes take DTOs plus
 * an endPoint string chosen by the caller. Simple writes report a bool and group uploads report a
 * GroupUploadedResponse. Holding-pen approve, delete and edit calls report a
 * HoldingPenUploadResponse, so callers can tell kinds of failure apart.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.WebService.DTO;

namespace DORVIREN.MINDAMobile.Core.WebService;

public interface IMindaMobileAPIService
{
    Task<bool> SignInAsync(string username, string password);

    Task<bool> SignInAsync();

    void SignOut();

    Task<string> GetAccessTokenAsync(bool force = false);

    Task<GroupsDetailsDTO> GetGroupsDetailsAsync(string animalGroupBPNumber);

    Task<List<NaitOnlyAnimalDTO>> GetNaitOnlyAnimalsAsync(string animalGroupBPNumber);

    Task<NaitDetailsDTO> GetNaitDetailsAsync(string animalGroupBPNumber);

    Task<AvailableIdentifiersDTO> GetAvailableIdentifiersAsync(string animalGroupBPNumber);

    /// <summary>
    /// Each call returns one PagedAnimalsDTO, bounded by the afterKey and count the caller passes.
    /// </summary>
    Task<PagedAnimalsDTO> GetHerdAnimalsAsync(string animalGroupBPNumber, int afterKey, int count);

    Task<ChecklistDetailsDTO> GetChecklistsDetailsAsync(string animalGroupBPNumber);

    Task<TemporaryTagsDTO> GetTemporaryTagsAsync(string animalGroupBPNumber);

    Task<NotificationResponseDTO> GetNotificationsAsync(IEnumerable<NotificationRequest> notificationRequests);

    /// <summary>
    /// eventIdVersions is optional and nullable, so omitting it passes null; a supplied dictionary
    /// holds at most one int per event Guid, since keys are unique.
    /// </summary>
    Task<EventDiffResponse> GetHoldingPenEventsAsync(
        string animalGroupBPNumber,
        Dictionary<Guid, int>? eventIdVersions = null);

    /// <summary>
    /// The int? result lets null come back as an outcome distinct from 0.
    /// </summary>
    Task<int?> GetPendingEventsAsync(string animalGroupBPNumber);

    Task<List<PaddockDTO>> GetPaddocksAsync(int farmId);

    Task<UserPermissionsResponse> GetPermissionsAsync();

    Task<List<ConditionTypeDTO>> GetConditionsAsync();

    Task<List<ProductTypeDTO>> GetProductsAsync();

    Task<List<FateCauseAndFateCodeDTO>> GetRemovalReasonsAsync();

    Task<List<MindaEnumDTO>> GetAnimalDisposalMethodsAsync();

    Task<List<MindaEnumDTO>> GetEidReplacementReasonsAsync();

    Task<List<MindaEnumDTO>> GetProductionTypesAsync();

    Task<List<MindaEnumDTO>> GetDiedTypesAsync();

    Task<AnimalNotesDTO> GetAnimalNotesAsync(string animalGroupBPNumber);

    Task<List<AnimalNoteCategoryDTO>> GetAnimalNoteCategoriesAsync();

    Task<bool> PutPastureCoverEventAsync(PastureCoverEventDTO pastureCover);

    /// <summary>
    /// The constraint limits T to AnimalEventDTO and its subclasses at compile time, and because
    /// the endpoint is a parameter, one method serves every event type.
    /// </summary>
    Task<bool> PutEventAsync<T>(T eventDTO, string endPoint) where T : AnimalEventDTO;

    Task<bool> PutEventsAsync<T>(IEnumerable<T> eventDTOs, string endPoint) where T : AnimalEventDTO;

    Task<GroupUploadedResponse> PutGroupAsync(GroupDTO groupDTO, string endPoint);

    Task<bool> PutChecklistAsync(ChecklistDTO checklistDTO, string endPoint);

    Task<bool> PutChecklistsAsync(IEnumerable<ChecklistDTO> checklistDTOs, string endPoint);

    Task<bool> PutTemporaryTagsAsync(IEnumerable<TemporaryTagDTO> temporaryTagDTOs, string endPoint);

    Task<bool> DeleteTemporaryTagsAsync(IEnumerable<Guid> temporaryTagIds, string endPoint);

    Task<bool> PutAnimalNotesAsync(IEnumerable<AnimalNoteDTO> animalNoteDTOs, string endPoint);

    Task<bool> DeleteAnimalNotesAsync(AnimalNoteDTO animalNoteDTO, string endPoint);

    Task<bool> PutHerdAuditAsync(HerdAuditDTO herdAuditDTO, string endPoint);

    Task<bool> PutHerdAuditsAsync(IEnumerable<HerdAuditDTO> herdAuditDTOs, string endPoint);

    /// <summary>
    /// Returns HoldingPenUploadResponse instead of bool, so callers can branch on each failure
    /// value that enum lists.
    /// </summary>
    Task<HoldingPenUploadResponse> ApproveEventsAsync(IEnumerable<Guid> eventIds, string endPoint);

    Task<HoldingPenUploadResponse> DeleteEventsAsync(IEnumerable<Guid> eventIds, string endPoint);

    Task<HoldingPenUploadResponse> EditEventAsync<T>(T eventDTO, string endPoint) where T : AnimalEventDTO;

    /// <summary>
    /// Mirrors the AnimalEventDTO put and edit methods for types derived from NaitOnlyDTO.
    /// </summary>
    Task<bool> PutNaitOnlyEventAsync<T>(T eventDTO, string endPoint) where T : NaitOnlyDTO;

    Task<bool> PutNaitOnlyEventsAsync<T>(IEnumerable<T> eventDTOs, string endPoint) where T : NaitOnlyDTO;

    Task<HoldingPenUploadResponse> EditNaitOnlyEventAsync<T>(T eventDTO, string endPoint) where T : NaitOnlyDTO;

    /// <summary>
    /// recentActivityStartRowId is nullable, so a call may pass no starting row id.
    /// </summary>
    Task<RecentActivityResponse> GetRecentActivitiesAsync(
        string animalGroupBPNumber,
        DateTimeOffset startDateTime,
        int? recentActivityStartRowId);

    Task<List<HoldingPenEventDTO>> GetRecentActivityEventsAsync(
        string animalGroupBPNumber,
        List<Guid> guids);

    Task<RecentActivityUserResponse> GetRecentActivityUsersAsync(
        string animalGroupBpNumber,
        DateTimeOffset startDateTime);

    Task<HistoricAnimalResponse> GetRecentActivityHistoricAnimalsAsync(
        List<HistoricAnimalWithRecentActivityId> historicAnimals);
}

/// <summary>
/// Explicit numbers fix each member's value whatever its position, so a new member needs an unused
/// number. Success is 0, which is also default(HoldingPenUploadResponse), so an unassigned value
/// reads as Success.
/// </summary>
public enum HoldingPenUploadResponse
{
    Success = 0,
    EventsNotInApprovableState = 1,
    OtherFailure = 2,
    DeviceOffline = 3,
    EventsNotInDeletableState = 4,
    EventVersionMismatch = 5,
}
