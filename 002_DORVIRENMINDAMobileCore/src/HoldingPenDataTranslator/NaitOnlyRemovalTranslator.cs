/*
 * Turns NAIT-only removal event data into display text: a one-line summary, label/value rows for
 * event detail and recent-activity views, and a JSON payload built from a typed DTO. Summary and
 * EventDataRows read loosely typed dictionary values by key. Location rows are added only after
 * "RemovalType" parses into RemovalTypeDTO. Each location number is checked against
 * referenceData.NaitDetails. The default location reads "My NAIT location", a listed location
 * shows its friendly name, and any other number falls back to plain text. The serializer applies
 * the same lookups to a NaitOnlyRemovalData model before writing JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;

namespace DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator;

public static class NaitOnlyRemovalTranslator
{
    /// <summary>
    /// Returns the description of the parsed removal type. A missing key, a null value or text that
    /// Enum.TryParse rejects gives an empty string. TryParse accepts a member name or its numeric
    /// string form.
    /// </summary>
    public static string Summary(Dictionary<string, object> eventData)
    {
        if (eventData.TryGetValue("RemovalType", out var removalTypeObj) &&
            removalTypeObj != null &&
            Enum.TryParse<RemovalTypeDTO>(removalTypeObj.ToString(), out var removalType))
        {
            return removalType.Description();
        }
        return string.Empty;
    }

    public static List<HoldingPenEventHelper.HoldingPenEventDataRow> EventDataRows(
        Dictionary<string, object> eventData,
        EventSummaryReferenceData referenceData)
    {
        var rows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();

        // Without a parsable removal type the method returns an empty list, so even location data
        // present in the dictionary produces no rows.
        if (eventData.TryGetValue("RemovalType", out var removalTypeValue) &&
            removalTypeValue != null &&
            Enum.TryParse<RemovalTypeDTO>(removalTypeValue.ToString(), out var removalType))
        {
            if (removalType == RemovalTypeDTO.Died)
            {
                // For Died, the Type row depends on this key. If the key is missing or null, no
                // Type row is added at all. Only a value whose string form is exactly "1" counts
                // as slaughtered; anything else shows "Not slaughtered".
                if (eventData.TryGetValue("WhetherSlaughtered", out var slaughteredValue) && slaughteredValue != null)
                {
                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Type", $"Died - {(slaughteredValue.ToString() == "1" ? "Slaughtered" : "Not slaughtered")}"));
                }
                if (eventData.TryGetValue("DisposalMethod", out var disposalMethodValue) && disposalMethodValue != null)
                {
                    // Matches disposal methods by comparing string forms, so a stored int 3 and an
                    // enum value 3 both match "3". With no match, no disposal row is added.
                    var disposalMethod = referenceData.MindaEnums
                        .Where(x => x.Type == MindaEnumType.AnimalDisposalMethod)
                        .ToList()
                        .Where(x => x.Value.ToString() == disposalMethodValue.ToString())
                        .FirstOrDefault();
                    if (disposalMethod != null)
                    {
                        rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Disposal method", disposalMethod.Description.HumanReadableString()));
                    }
                }
            }
            else
            {
                rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Type", removalType.Description()));
            }

            // The From row appears only when the key exists. A key holding null adds a row with an
            // empty value.
            if (eventData.TryGetValue("NaitFromLocationNumber", out var fromLocObj))
            {
                if (fromLocObj != null)
                {
                    // An unboxing cast, so the stored value must be a boxed long; an int or a
                    // string would throw InvalidCastException.
                    long location = (long)fromLocObj;
                    var determinedNaitLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == location);
                    // The default location is tested before the list lookup, so it shows "My NAIT
                    // location" even when it also appears in NaitLocations.
                    if (location == referenceData.NaitDetails.DefaultNaitLocation)
                    {
                        rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("From NAIT location", $"{location}\nMy NAIT location"));
                    }
                    else if (determinedNaitLocation != null)
                    {
                        rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("From NAIT location", $"{location}\n{determinedNaitLocation.FriendlyName}"));
                    }
                    else
                    {
                        rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("From NAIT location", location.ToString()));
                    }
                }
                else
                {
                    rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("From NAIT location", ""));
                }
                // Destination rows are nested inside the From-key check, so they appear only for
                // Died or Sold and only when NaitFromLocationNumber is present.
                if (removalType == RemovalTypeDTO.Died || removalType == RemovalTypeDTO.Sold)
                {
                    // A missing destination key adds an empty row, whereas a key present with null
                    // adds nothing.
                    if (eventData.TryGetValue("NaitToLocationNumber", out var toLocObj))
                    {
                        if (toLocObj != null)
                        {
                            long location = (long)toLocObj;
                            var determinedNaitLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == location);
                            if (location == referenceData.NaitDetails.DefaultNaitLocation)
                            {
                                rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Destination NAIT location", $"{location}\nMy NAIT location"));
                            }
                            else if (determinedNaitLocation != null)
                            {
                                rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Destination NAIT location", $"{location}\n{determinedNaitLocation.FriendlyName}"));
                            }
                            else
                            {
                                // A number that is neither default nor listed shows as digits,
                                // except 1, which shows MobileAppConstants.AccreditedEntityText.
                                rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Destination NAIT location", location == 1L ? MobileAppConstants.AccreditedEntityText : location.ToString()));
                            }
                        }
                    }
                    else
                    {
                        rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Destination NAIT location", ""));
                    }
                }
            }
        }

        return rows;
    }

    /// <summary>
    /// Builds the stored JSON form from the typed DTO. The raw RemovalTypeDTO drives the branches
    /// below, while the model receives the value mapped by MapNaitOnlyRemovalTypeDTO.
    /// </summary>
    public static string SerializeNaitOnlyRemovalEventData(NaitOnlyRemovalDTO eventData, EventSummaryReferenceData referenceData)
    {
        var serializationModel = new NaitOnlyRemovalData
        {
            NaitLocationNumber = eventData.NaitFromLocationNumber
        };

        var removalTypeDTO = eventData.RemovalType;
        serializationModel.RemovalType = eventData.MapNaitOnlyRemovalTypeDTO(eventData.RemovalType);

        // Only Died events carry a disposal method and a died type. Each is stored as the whole
        // matching MindaEnum, and an unmatched value leaves the property unset.
        if (removalTypeDTO == RemovalTypeDTO.Died)
        {
            if (eventData.DisposalMethod != null)
            {
                MindaEnum disposalMethod = referenceData.MindaEnums
                    .Where(x => x.Type == MindaEnumType.AnimalDisposalMethod)
                    .ToList()
                    .Where(x => x.Value.ToString() == eventData.DisposalMethod.ToString())
                    .FirstOrDefault();
                if (disposalMethod != null)
                {
                    serializationModel.DisposalMethod = disposalMethod;
                }
            }
            if (eventData.WhetherSlaughtered != null)
            {
                // WhetherSlaughtered is matched against DiedType entries by string form.
                // EventDataRows instead tests the dictionary value for "1".
                MindaEnum diedType = referenceData.MindaEnums
                    .Where(x => x.Type == MindaEnumType.DiedType)
                    .ToList()
                    .Where(x => x.Value.ToString() == eventData.WhetherSlaughtered.ToString())
                    .FirstOrDefault();
                if (diedType != null)
                {
                    serializationModel.DiedType = diedType;
                }
            }
        }

        // Starts empty so the JSON carries "" when the source number is null. An unlisted,
        // non-default source also keeps "", whereas an unlisted destination falls back to its
        // number.
        serializationModel.NaitLocationName = "";
        if (eventData.NaitFromLocationNumber != null)
        {
            var determinedSourceNaitLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == eventData.NaitFromLocationNumber);
            if (eventData.NaitFromLocationNumber == referenceData.NaitDetails.DefaultNaitLocation)
            {
                serializationModel.NaitLocationName = "My NAIT location";
            }
            else if (determinedSourceNaitLocation != null)
            {
                serializationModel.NaitLocationName = determinedSourceNaitLocation.FriendlyName ?? "";
            }
        }

        if (removalTypeDTO == RemovalTypeDTO.Died || removalTypeDTO == RemovalTypeDTO.Sold)
        {
            // Copied for Died and Sold even when null; for other removal types the destination
            // number and name are never set.
            serializationModel.NaitDestinationLocationNumber = eventData.NaitToLocationNumber;
            if (eventData.NaitToLocationNumber != null)
            {
                // The nullable number has already been null-checked, so this cast only unwraps it.
                long location = (long)eventData.NaitToLocationNumber;
                var determinedNaitLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == location);
                if (location == referenceData.NaitDetails.DefaultNaitLocation)
                {
                    serializationModel.NaitDestinationLocationName = "My NAIT location";
                }
                else if (determinedNaitLocation != null)
                {
                    serializationModel.NaitDestinationLocationName = determinedNaitLocation.FriendlyName ?? "";
                }
                else
                {
                    serializationModel.NaitDestinationLocationName = location == 1L ? MobileAppConstants.AccreditedEntityText : location.ToString();
                }
            }
        }

        // Serialized with Newtonsoft.Json default settings.
        return JsonConvert.SerializeObject(serializationModel);
    }

    /// <summary>
    /// Recent activity shows exactly the same rows as the event detail.
    /// </summary>
    public static List<HoldingPenEventHelper.HoldingPenEventDataRow> RecentActivityDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        => EventDataRows(eventData, referenceData);
}
