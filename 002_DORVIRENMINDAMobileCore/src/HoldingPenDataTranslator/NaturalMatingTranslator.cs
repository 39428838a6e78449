/*
 * Turns natural-mating event data into a summary, detail rows, recent-activity rows and a JSON
 * payload. Dictionary values for "MatingType" and "Bull" are JSON text, deserialized with
 * Newtonsoft.Json from their ToString form. A bull is resolved by AnimalKey against
 * referenceData.BullsInHerd. Failing that, the DTO's birth ID is formatted through
 * DomainHelper.BirthId, and failing that too it reads as unknown. Herd bulls display as birth ID
 * and, when named, the name on a second line.
 */
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;

namespace DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator;

public static class NaturalMatingTranslator
{
    public static string Summary(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
    {
        // The mating type takes priority: when it is present, the summary returns its description
        // and the bull is never shown.
        if (eventData.TryGetValue("MatingType", out var matingTypeData) && matingTypeData != null)
        {
            // The value's ToString output must be JSON that Newtonsoft can read as the enum, such
            // as a number or a quoted member name.
            var matingType = JsonConvert.DeserializeObject<RunWithBullMatingEventMatingType>(matingTypeData.ToString());
            return matingType.Description();
        }

        if (eventData.TryGetValue("Bull", out var bullData) && bullData != null)
        {
            var bull = JsonConvert.DeserializeObject<BullIdentifierDTO>(bullData.ToString());
            var determinedBull = referenceData.BullsInHerd
                .Where(x => x.AnimalKey == bull?.AnimalKey)
                .FirstOrDefault();
            if (determinedBull != null)
            {
                // The summary shows the herd bull's name alone, or its birth ID when the name is
                // null or empty, unlike the rows, which show both.
                return $"Bull: {(!string.IsNullOrEmpty(determinedBull.Name) ? determinedBull.Name : determinedBull.BirthId)}";
            }
            if (bull.BirthId != null)
            {
                return $"Bull: {DomainHelper.BirthId(bull.BirthId.Herd, bull.BirthId.Year, bull.BirthId.Sequence)}";
            }
            // Reached when the bull is neither in the herd list nor carries a birth ID. This
            // literal text differs from SummaryString.Unknown, which the row methods use.
            return "Bull: unknown";
        }
        return string.Empty;
    }

    public static List<HoldingPenEventHelper.HoldingPenEventDataRow> EventDataRows(
        Dictionary<string, object> eventData,
        EventSummaryReferenceData referenceData)
    {
        var rows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();

        // Adds a Run type row only when a mating type is present. A Bull row is always added,
        // empty when the key is missing or null.
        if (eventData.TryGetValue("MatingType", out var matingTypeData) && matingTypeData != null)
        {
            var matingType = JsonConvert.DeserializeObject<RunWithBullMatingEventMatingType>(matingTypeData.ToString());
            rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Run type", matingType.Description()));
        }

        if (eventData.TryGetValue("Bull", out var bullData) && bullData != null)
        {
            string bullValue = null;
            var bull = JsonConvert.DeserializeObject<BullIdentifierDTO>(bullData.ToString());
            var determinedBull = referenceData.BullsInHerd
                .Where(x => x.AnimalKey == bull?.AnimalKey)
                .FirstOrDefault();
            if (determinedBull != null)
            {
                // Gives the birth ID, a newline, then the name; with a null or empty name, the
                // birth ID alone. A null result becomes an empty string.
                bullValue = (!string.IsNullOrEmpty(determinedBull.Name) ? $"{determinedBull.BirthId}\n{determinedBull.Name}" : determinedBull.BirthId) ?? "";
            }
            else if (bull.BirthId != null)
            {
                bullValue = DomainHelper.BirthId(bull.BirthId.Herd, bull.BirthId.Year, bull.BirthId.Sequence) ?? "";
            }
            else
            {
                bullValue = SummaryString.Unknown.Description();
            }

            rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow($"Bull", bullValue));
        }
        else
        {
            rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Bull", ""));
        }

        return rows;
    }

    /// <summary>
    /// Stores the bull's key and display ID only. The mating type is not written here, and a null
    /// Bull serializes the model with its defaults.
    /// </summary>
    public static string SerializeNaturalMatingEventData(NaturalMatingDTO eventData, EventSummaryReferenceData referenceData)
    {
        var serializationModel = new MatingEventData();
        if (eventData.Bull != null)
        {
            serializationModel.BullAnimalKey = eventData.Bull.AnimalKey;
            var determinedBull = referenceData.BullsInHerd
                .Where(x => x.AnimalKey == eventData.Bull?.AnimalKey)
                .FirstOrDefault();
            if (determinedBull != null)
            {
                // Uses the same display formatting as the row methods, so stored and freshly built
                // displays match.
                serializationModel.BullDisplayId = (!string.IsNullOrEmpty(determinedBull.Name) ? $"{determinedBull.BirthId}\n{determinedBull.Name}" : determinedBull.BirthId) ?? "";
            }
            else if (eventData.Bull.BirthId != null)
            {
                serializationModel.BullDisplayId = DomainHelper.BirthId(eventData.Bull.BirthId.Herd, eventData.Bull.BirthId.Year, eventData.Bull.BirthId.Sequence) ?? "";
            }
            else
            {
                serializationModel.BullDisplayId = SummaryString.Unknown.Description();
            }
        }

        return JsonConvert.SerializeObject(serializationModel);
    }

    /// <summary>
    /// isRunWithBull suppresses the Run type row. Unlike EventDataRows, a missing or null bull
    /// shows "Not provided" rather than an empty value.
    /// </summary>
    public static List<HoldingPenEventHelper.HoldingPenEventDataRow> RecentActivityDataRows(
        Dictionary<string, object> eventData,
        EventSummaryReferenceData referenceData,
        bool isRunWithBull = false)
    {
        var rows = new List<HoldingPenEventHelper.HoldingPenEventDataRow>();

        if (eventData.TryGetValue("MatingType", out var matingTypeData) && matingTypeData != null && !isRunWithBull)
        {
            var matingType = JsonConvert.DeserializeObject<RunWithBullMatingEventMatingType>(matingTypeData.ToString());
            rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow("Run type", matingType.Description()));
        }

        // Bull
        var bullValue = "Not provided";
        if (eventData.TryGetValue("Bull", out var bullData) && bullData != null)
        {
            var bull = JsonConvert.DeserializeObject<BullIdentifierDTO>(bullData.ToString());
            var determinedBull = referenceData.BullsInHerd
                .Where(x => x.AnimalKey == bull?.AnimalKey)
                .FirstOrDefault();
            if (determinedBull != null)
            {
                bullValue = (!string.IsNullOrEmpty(determinedBull.Name) ? $"{determinedBull.BirthId}\n{determinedBull.Name}" : determinedBull.BirthId) ?? "";
            }
            else if (bull.BirthId != null)
            {
                bullValue = DomainHelper.BirthId(bull.BirthId.Herd, bull.BirthId.Year, bull.BirthId.Sequence) ?? "";
            }
            else
            {
                bullValue = SummaryString.Unknown.Description();
            }
        }
        // Always added, so recent activity shows a Bull row on every call.
        rows.Add(new HoldingPenEventHelper.HoldingPenEventDataRow($"Bull", bullValue));

        return rows;
    }
}
