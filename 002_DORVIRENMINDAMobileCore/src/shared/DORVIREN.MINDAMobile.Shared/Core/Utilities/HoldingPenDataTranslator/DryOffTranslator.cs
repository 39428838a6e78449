/*
 * Turns dry-off event data into display text, display rows and stored JSON, with no shared state
 * between calls. Summary and EventDataRows read the "DryOffReason" entry of an event dictionary,
 * parse it as DryOffReasonDTO and show its description. SerializeDryOffEventData maps the DTO
 * reason to the domain reason, copies four IsXXAffected flags from the reference health record
 * whose key matches the event id, and returns the result as JSON. RecentActivityDataRows returns
 * the same rows as EventDataRows.
 */
using Newtonsoft.Json;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Utilities;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Principal;
using DataContext = DORVIREN.MINDAMobile.Core.Services.DataContext;
using DryOffReason = DORVIREN.MINDAMobile.Core.Domain.DryOffReason;

namespace DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator
{
    public static class DryOffTranslator
    {
        public static string Summary(Dictionary<string, object> eventData)
        {
            // A missing key leaves reasonString null, which is handled below.
            eventData.TryGetValue("DryOffReason", out object reasonString);

            // Enum.TryParse accepts a member name or a numeric string; any other value gives an
            // empty summary.
            if (reasonString != null && Enum.TryParse(reasonString.ToString(), out DryOffReasonDTO reason))
            {
                return reason.Description();
            }
            else
            {
                return string.Empty;
            }
        }

        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> EventDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            List<HoldingPenEventHelper.HoldingPenEventDataRow> dataRows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();

            eventData.TryGetValue("DryOffReason", out object reasonString);

            // A parsed reason gives one "Reason" row.
            if (reasonString != null && Enum.TryParse(reasonString.ToString(), out DryOffReasonDTO reason))
            {
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Reason", reason.Description()));
            }

            // Only a missing or null value gets the NotSpecified row. A value that fails to parse
            // adds no row, so the list comes back empty.
            if (reasonString == null)
            {
                dataRows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Reason", Domain.DryOffReason.NotSpecified.Description()));
            }

            return dataRows;
        }

        public static string SerializeDryOffEventData(DryOffEventDTO eventData, EventSummaryReferenceData referenceData)
        {
            var dryOffEventData = new DryOffEventData();

            dryOffEventData.Reason = MapReasonDTOtoReason(eventData.DryOffReason);

            // Takes the first record keyed by this event id. If there is none, the result is null
            // and the affected flags keep their defaults.
            var referenceHealthRecord = referenceData.ReferenceHealthRecords.Where(x => x.Key == eventData.EventId).Select(x => x.Value).FirstOrDefault();
           
            if (referenceHealthRecord != null)
            {  
                dryOffEventData.IsLFAffected= referenceHealthRecord.Data.IsLFAffected;
                dryOffEventData.IsLRAffected = referenceHealthRecord.Data.IsLRAffected;
                dryOffEventData.IsRFAffected = referenceHealthRecord.Data.IsRFAffected;
                dryOffEventData.IsRRAffected = referenceHealthRecord.Data.IsRRAffected;
            }

            // The reason is null when the DTO had none or had a value that MapReasonDTOtoReason
            // does not map.
            return JsonConvert.SerializeObject(dryOffEventData);
        }

        /// <summary>
        /// Maps each DTO reason to the domain member of the same name, and returns null for a null
        /// input or any value without a case.
        /// </summary>
        private static DryOffReason? MapReasonDTOtoReason(DryOffReasonDTO? reasonDTO) 
        {
            if (!reasonDTO.HasValue)
                return null;

            switch (reasonDTO)
            {
                case DryOffReasonDTO.Eczema:
                    return DryOffReason.Eczema;

                case DryOffReasonDTO.EndLactation:
                    return DryOffReason.EndLactation;

                case DryOffReasonDTO.Lameness:
                    return DryOffReason.Lameness;

                case DryOffReasonDTO.FarmManagement:
                    return DryOffReason.FarmManagement;

                case DryOffReasonDTO.Mastitis:
                    return DryOffReason.Mastitis;

                case DryOffReasonDTO.OtherCauses:
                    return DryOffReason.OtherCauses;

                case DryOffReasonDTO.SicknessDisease:
                    return DryOffReason.SicknessDisease;
            }
            return null;
        }

        /// <summary>
        /// Recent activity reuses the detail rows unchanged, so a change to EventDataRows shows up
        /// in both views.
        /// </summary>
        public static List<HoldingPenEventHelper.HoldingPenEventDataRow> RecentActivityDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            return EventDataRows(eventData, referenceData);
        }
    }
}
