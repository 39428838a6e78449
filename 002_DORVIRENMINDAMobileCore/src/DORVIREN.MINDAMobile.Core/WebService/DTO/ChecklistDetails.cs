/*
 * Separates checklists kept for an animal from those kept for a job.
 */
namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

public enum ChecklistType
{
    Animal,
    Job
}
