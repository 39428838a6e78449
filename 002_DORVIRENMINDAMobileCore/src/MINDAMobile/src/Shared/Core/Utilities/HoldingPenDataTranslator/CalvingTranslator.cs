/*
 * Turns a calving event into display text for the holding pen screens and into the JSON payload of
 * a CalvingEventData. Summary builds a one-line fate and calf ID string. EventDataRows and
 * RecentActivityDataRows read the same dictionary keys (Sex, Fate, BirthId, ProductionType,
 * NaitLocationNumber, AssistanceLevel, Note, Comments) into labelled rows, looking up production
 * types and NAIT locations in the passed reference data. SerializeCalvingEventData goes the other
 * way, from a CalvingEventDTO to a JSON string, and uses the two private mappers to turn DTO fate
 * and comment codes into domain fate IDs and BirthingCode values. The class holds no state, and
 * each method works only on its arguments.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.WebService;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using static DORVIREN.MINDAMobile.Core.Utilities.HoldingPenEventHelper;
using System.Text.RegularExpressions;

namespace DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator
{
    /// <summary>
    /// Has no fields, so each method depends only on its arguments and on the enums and helpers it
    /// calls.
    /// </summary>
    public static class CalvingTranslator
    {
        /// <summary>
        /// Builds "&lt;fate&gt;: &lt;calf ID&gt;", where the fate part is the parsed fate's
        /// Description. A missing, null or unparseable Fate gives "Fate not recorded:" instead.
        /// With no BirthId the string ends at the colon with no trailing space.
        /// </summary>
        public static string Summary(Dictionary<string, object> eventData)
        {
            var result = string.Empty;
            // Enum.TryParse accepts either a member name or a numeric string, so the name text and
            // its number both parse.
            if (eventData.TryGetValue("Fate", out var fate)
                && fate != null
                && Enum.TryParse<CalfFateDTO>(fate.ToString(), out var typedFate))
            {
                result += typedFate.Description() + ":";
            }
            else
            {
                result += "Fate not recorded:";
            }

            if (eventData.TryGetValue("BirthId", out var birthInfo)
                && birthInfo != null)
            {
                // Deserializes the value's ToString() output, so the stored object must print as
                // JSON for a BirthIdDTO, as a JObject or a JSON string does.
                var birthId = JsonConvert.DeserializeObject<BirthIdDTO>(birthInfo.ToString());

                // Add the entire birthId, this should include a blank herd
                result += " " + DomainHelper.BirthId(birthId.Herd, birthId.Year, birthId.Sequence);
            }

            return result;
        }

        /// <summary>
        /// Always returns Calf sex, Calf fate, Calf ID, Production type, NAIT location and Calving
        /// notes rows in that order, with an empty value when a key is missing or unusable, so the
        /// layout stays fixed. The Assistance and Comments rows are added only when their keys are
        /// present.
        /// </summary>
        public static List<HoldingPenEventDataRow> EventDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            var rows = new List<HoldingPenEventDataRow>();

            // A missing key, a null value or text that is neither a CalfSexDTO name nor a number
            // all fall through to the blank row below.
            if (eventData.TryGetValue("Sex", out var sex)
                && sex != null
                && Enum.TryParse<CalfSexDTO>(sex.ToString(), out var typedsex))
            {
                rows.Add(new HoldingPenEventDataRow("Calf sex", typedsex.Description()));
            }
            else
            {
                rows.Add(new HoldingPenEventDataRow("Calf sex", ""));
            }

            if (eventData.TryGetValue("Fate", out var fate)
                && fate != null
                && Enum.TryParse<CalfFateDTO>(fate.ToString(), out var typedFate))
            {
                rows.Add(new HoldingPenEventDataRow("Calf fate", typedFate.Description()));
            }
            else
            {
                rows.Add(new HoldingPenEventDataRow("Calf fate", ""));
            }
            if (eventData.TryGetValue("BirthId", out var birthInfo)
                && birthInfo != null)
            {
                var birthId = JsonConvert.DeserializeObject<BirthIdDTO>(birthInfo.ToString());
                rows.Add(new HoldingPenEventDataRow("Calf ID", DomainHelper.BirthId(birthId.Herd, birthId.Year, birthId.Sequence)));
            }
            else
            {
                rows.Add(new HoldingPenEventDataRow("Calf ID", ""));
            }

            if (eventData.TryGetValue("ProductionType", out var productionType)
                && productionType != null)
            {
                // Matches a ProductionType reference entry by either its numeric Value or its
                // Description, so a stored "2" and a stored description both resolve to the same
                // entry. The first match wins.
                var type = referenceData.MindaEnums.FirstOrDefault(x => x.Type == MindaEnumType.ProductionType && (x.Value.ToString() == productionType.ToString() || x.Description == productionType.ToString()));
                if (type != null)
                {
                    rows.Add(new HoldingPenEventDataRow("Production type", type.Description));
                }
                else
                {
                    // A value that matches no reference entry shows "Unknown", unlike a missing
                    // key, which shows an empty value.
                    rows.Add(new HoldingPenEventDataRow("Production type", "Unknown"));
                }
            }
            else
            {
                rows.Add(new HoldingPenEventDataRow("Production type", ""));
            }
            if (eventData.TryGetValue("NaitLocationNumber", out var naitLocation)
            && naitLocation != null)
            {
                // This is an unboxing cast, so the boxed value must be exactly a long. A boxed int
                // or a string here throws InvalidCastException.
                var naitLocationNumber = (long)naitLocation;
                var thisServerLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == naitLocationNumber);

                // Checked before the list lookup, so the default location shows "My NAIT location"
                // even if NaitLocations also lists it under another friendly name. The number and
                // the label are joined by a newline, e.g. 12345 becomes "12345\nMy NAIT location".
                if (naitLocationNumber == referenceData.NaitDetails.DefaultNaitLocation)
                {
                    rows.Add(new HoldingPenEventDataRow("NAIT location", $"{naitLocationNumber}" + "\nMy NAIT location"));
                }
                else if (thisServerLocation != null)
                {
                    rows.Add(new HoldingPenEventDataRow("NAIT location", $"{naitLocationNumber}" + "\n" + thisServerLocation.FriendlyName));
                }
                else
                {
                    // A number that is neither the default nor in the reference list is shown on
                    // its own.
                    rows.Add(new HoldingPenEventDataRow("NAIT location", naitLocationNumber.ToString()));
                }
            }
            else
            {
                rows.Add(new HoldingPenEventDataRow("NAIT location", ""));
            }


            // Three cases apply here. An absent key adds no row. A key present with a null value
            // adds the Unknown description of the domain AssistanceLevel enum. A non-null value
            // adds a row only if it parses as AssistanceLevelDTO.
            if (eventData.TryGetValue("AssistanceLevel", out var assistanceLevel))
            {
                if (assistanceLevel == null)
                {
                    rows.Add(new HoldingPenEventDataRow("Assistance", AssistanceLevel.Unknown.Description()));
                }
                else
                {
                    if (Enum.TryParse<AssistanceLevelDTO>(assistanceLevel.ToString(), out var typedAssistanceLevel))
                    {
                        rows.Add(new HoldingPenEventDataRow("Assistance", typedAssistanceLevel.Description()));
                    }
                }
            }
            if (eventData.TryGetValue("Note", out var note) && note != null)
            {

                // Escapes single quotes as \', trims, then replaces each run of CR/LF characters
                // with one space, so "Calf's fine\r\n\r\nDam ok " becomes "Calf\'s fine Dam ok".
                // Trimming first strips leading and trailing line breaks before the regex could
                // turn them into spaces.
                var calvingNote = Regex.Replace((note.ToString() ?? "").Replace("'", "\\'").Trim(), @"[\r\n]+", " ");

                rows.Add(new HoldingPenEventDataRow("Calving notes", calvingNote));
            }
            else
            {
                rows.Add(new HoldingPenEventDataRow("Calving notes", ""));
            }
            if (eventData.TryGetValue("Comments", out var comments)
                && comments != null)
            {
                // The Comments value must print as a JSON array. Each element is parsed as a
                // CommentCodeDTO name or number, and its Description goes on its own line.
                var commentsArray = JsonConvert.DeserializeObject<object[]>(comments.ToString());
                rows.Add(new HoldingPenEventDataRow("Comments", string.Join("\n", commentsArray.Select(x => { Enum.TryParse(x.ToString(), out CommentCodeDTO typedComment); return typedComment.Description(); }))));
            }

            return rows;

        }

        /// <summary>
        /// Fills a CalvingEventData from the DTO and returns it as JSON. Sex, Fate, AssistanceLevel
        /// and each comment are read with int.Parse, so non-numeric text in any of them throws
        /// FormatException rather than being skipped.
        /// </summary>
        public static string SerializeCalvingEventData(CalvingEventDTO eventData, EventSummaryReferenceData referenceData)
        {
            var calvingData = new CalvingEventData();

            if (eventData.Sex != null)
            {
                calvingData.CalfSexId = int.Parse(eventData.Sex);
            }

            if (eventData.Fate != null)
            {
                // Fate is remapped from the DTO value to the domain fate ID. An unmatched fate
                // leaves CalfFateId null.
                calvingData.CalfFateId = MapFateDTOtoFateID(eventData.Fate);
            }
            // Uses the same Value-or-Description match as the display rows. When nothing matches,
            // ProductionType is set to null rather than left out.
            var productionType = referenceData.MindaEnums.FirstOrDefault(x => x.Type == MindaEnumType.ProductionType && (x.Value.ToString() == eventData.ProductionType || x.Description == eventData.ProductionType));

            calvingData.ProductionType = productionType;

            if (eventData.BirthId != null)
            {
                calvingData.BirthIdPrefix = eventData.BirthId.Herd;
                calvingData.BirthIdSequence = eventData.BirthId.Sequence;
                // For example, 2023 becomes 23 and 2005 becomes 5, since the result is an integer
                // with no leading zero.
                calvingData.BirthIdYear = eventData.BirthId.Year % 100; // Get the last 2 digits
            }

            if (eventData.NaitLocationNumber != null)
            {
                calvingData.NaitCurrentLocationNumber = eventData.NaitLocationNumber;
                var thisServerLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == eventData.NaitLocationNumber);

                // The name follows the same precedence as the display rows: the default location
                // first, then a friendly name from the list. An unlisted number keeps
                // NaitCurrentLocationNumber but leaves NaitCurrentLocationName unset.
                if (eventData.NaitLocationNumber == referenceData.NaitDetails.DefaultNaitLocation)
                {
                    calvingData.NaitCurrentLocationName = "My NAIT location";
                }
                else if (thisServerLocation != null)
                {
                    // A listed location with a null FriendlyName is stored as an empty name rather
                    // than null.
                    calvingData.NaitCurrentLocationName = thisServerLocation.FriendlyName ?? "";
                }
            }

            if (eventData.AssistanceLevel != null)
            {
                calvingData.AssistanceLevelId = int.Parse(eventData.AssistanceLevel);
            }
            else
            {
                calvingData.AssistanceLevelId = 3; // Unknown
            }

            if (eventData.Comments != null && eventData.Comments.Count > 0)
            {
                // Maps each comment to a BirthingCode, sorts the codes by their underlying value
                // and joins their names with commas. The trailing Select(m => m) changes nothing.
                var stringComments = string.Join(",", eventData.Comments.Select(x => { return MapCommentToBirthingCodes(x); }).OrderBy(map => map).Select(m => m));
                var codes = stringComments.Split(new char[] { ',' }, options: StringSplitOptions.RemoveEmptyEntries);
                // Splitting and parsing each name back gives CommentCodes as the mapped codes in
                // ascending enum order, with duplicates kept. Because the list had at least one
                // entry, the joined text is never empty.
                calvingData.CommentCodes = codes.Select(x => (BirthingCode)Enum.Parse(typeof(BirthingCode), x)).ToArray();
            }
            else
            {
                // A null or empty comment list gives an empty array, so the JSON carries [] rather
                // than null.
                calvingData.CommentCodes = new BirthingCode[] { };
            }
            return JsonConvert.SerializeObject(calvingData);
        }

        private static int? MapFateDTOtoFateID(string fate)
        {
            // int.Parse throws FormatException on non-numeric text. A number matching none of the
            // four CalfFateDTO members returns null.
            switch (int.Parse(fate))
            {
                case (int)CalfFateDTO.Bobbied:
                    return 2;
                case (int)CalfFateDTO.Died:
                    return 0;
                case (int)CalfFateDTO.Reared:
                    return 3;
                case (int)CalfFateDTO.Sold:
                    return 1;
                default:
                    return null;
            }

        }
        private static BirthingCode MapCommentToBirthingCodes(string CommentCode)
        {
            // Converts one numeric comment code to the BirthingCode of the same name. Any number
            // not listed below falls to ReferToComment, and non-numeric text throws from
            // int.Parse.
            int thisComment = int.Parse(CommentCode);
            var commentCode = BirthingCode.ReferToComment;
            switch (thisComment)
            {
                case (int)CommentCodeDTO.AbortedCalf:
                    commentCode = BirthingCode.AbortedCalf;
                    break;
                case (int)CommentCodeDTO.BrainDamagedRetardedSpastic:
                    commentCode = BirthingCode.BrainDamagedRetardedSpastic;
                    break;
                case (int)CommentCodeDTO.BowelOrIntestineAbnormality:
                    commentCode = BirthingCode.BowelOrIntestineAbnormality;
                    break;
                case (int)CommentCodeDTO.CalfBlind:
                    commentCode = BirthingCode.CalfBlind;
                    break;
                case (int)CommentCodeDTO.BreathingDifficulties:
                    commentCode = BirthingCode.BreathingDifficulties;
                    break;
                case (int)CommentCodeDTO.CalfTooLarge:
                    commentCode = BirthingCode.CalfTooLarge;
                    break;
                case (int)CommentCodeDTO.CleftPalate:
                    commentCode = BirthingCode.CleftPalate;
                    break;
                case (int)CommentCodeDTO.Caesarean:
                    commentCode = BirthingCode.Caesarean;
                    break;
                case (int)CommentCodeDTO.ComplexVertebralMalformation:
                    commentCode = BirthingCode.ComplexVertebralMalformation;
                    break;
                case (int)CommentCodeDTO.BornDeadDueToCalvingDifficulty:
                    commentCode = BirthingCode.BornDeadDueToCalvingDifficulty;
                    break;
                case (int)CommentCodeDTO.DiedWithin1To4DaysDueToCalvingDifficulty:
                    commentCode = BirthingCode.DiedWithin1To4DaysDueToCalvingDifficulty;
                    break;
                case (int)CommentCodeDTO.DiedAfter4DaysDueToCalvingDifficulty:
                    commentCode = BirthingCode.DiedAfter4DaysDueToCalvingDifficulty;
                    break;
                case (int)CommentCodeDTO.DiedNotDueToCalvingDifficulty:
                    commentCode = BirthingCode.DiedNotDueToCalvingDifficulty;
                    break;
                case (int)CommentCodeDTO.DifficultToRearWontDrink:
                    commentCode = BirthingCode.DifficultToRearWontDrink;
                    break;
                case (int)CommentCodeDTO.EstimatedCalvingDate:
                    commentCode = BirthingCode.EstimatedCalvingDate;
                    break;
                case (int)CommentCodeDTO.ExtraTeats:
                    commentCode = BirthingCode.ExtraTeats;
                    break;
                case (int)CommentCodeDTO.Hernia:
                    commentCode = BirthingCode.Hernia;
                    break;
                case (int)CommentCodeDTO.InducedCalf:
                    commentCode = BirthingCode.InducedCalf;
                    break;
                case (int)CommentCodeDTO.Mulefoot:
                    commentCode = BirthingCode.Mulefoot;
                    break;
                case (int)CommentCodeDTO.MummifiedCalf:
                    commentCode = BirthingCode.MummifiedCalf;
                    break;
                case (int)CommentCodeDTO.MalpresentationBreech:
                    commentCode = BirthingCode.MalpresentationBreech;
                    break;
                case (int)CommentCodeDTO.OtherDeformityExtraMissingLimbsEtc:
                    commentCode = BirthingCode.OtherDeformityExtraMissingLimbsEtc;
                    break;
                case (int)CommentCodeDTO.ParalysedLegs:
                    commentCode = BirthingCode.ParalysedLegs;
                    break;
                case (int)CommentCodeDTO.Polled:
                    commentCode = BirthingCode.Polled;
                    break;
                case (int)CommentCodeDTO.PrematureCalf:
                    commentCode = BirthingCode.PrematureCalf;
                    break;
                case (int)CommentCodeDTO.RedFactor:
                    commentCode = BirthingCode.RedFactor;
                    break;
                case (int)CommentCodeDTO.StillBorn:
                    commentCode = BirthingCode.StillBorn;
                    break;
                case (int)CommentCodeDTO.Scours:
                    commentCode = BirthingCode.Scours;
                    break;
                case (int)CommentCodeDTO.SpinalDeformity:
                    commentCode = BirthingCode.SpinalDeformity;
                    break;
                case (int)CommentCodeDTO.ShortJaw:
                    commentCode = BirthingCode.ShortJaw;
                    break;
                case (int)CommentCodeDTO.SwollenJoints:
                    commentCode = BirthingCode.SwollenJoints;
                    break;
                case (int)CommentCodeDTO.TailDeformityNoTail:
                    commentCode = BirthingCode.TailDeformityNoTail;
                    break;
                case (int)CommentCodeDTO.TwistedFeet:
                    commentCode = BirthingCode.TwistedFeet;
                    break;
                case (int)CommentCodeDTO.CalfWeakAndOrSmall:
                    commentCode = BirthingCode.CalfWeakAndOrSmall;
                    break;
                default:
                    commentCode = BirthingCode.ReferToComment;
                    break;
            }
            return commentCode;
        }

        /// <summary>
        /// Translate the JSON data from event to rows of info.
        /// </summary>
        public static List<HoldingPenEventDataRow> RecentActivityDataRows(Dictionary<string, object> eventData, EventSummaryReferenceData referenceData)
        {
            // Reads the same keys in the same order as EventDataRows, but adds a row only when a
            // value resolves, so a missing key leaves no blank row. ProductionType still shows
            // "Unknown" for a value with no matching reference entry.
            var rows = new List<HoldingPenEventDataRow>();

            if (eventData.TryGetValue("Sex", out var sex)
                && sex != null
                && Enum.TryParse<CalfSexDTO>(sex.ToString(), out var typedsex))
            {
                rows.Add(new HoldingPenEventDataRow("Calf sex", typedsex.Description()));
            }

            if (eventData.TryGetValue("Fate", out var fate)
                && fate != null
                && Enum.TryParse<CalfFateDTO>(fate.ToString(), out var typedFate))
            {
                rows.Add(new HoldingPenEventDataRow("Calf fate", typedFate.Description()));
            }

            if (eventData.TryGetValue("BirthId", out var birthInfo)
                && birthInfo != null)
            {
                var birthId = JsonConvert.DeserializeObject<BirthIdDTO>(birthInfo.ToString());
                rows.Add(new HoldingPenEventDataRow("Calf ID", DomainHelper.BirthId(birthId.Herd, birthId.Year, birthId.Sequence)));
            }

            if (eventData.TryGetValue("ProductionType", out var productionType)
                && productionType != null)
            {
                var type = referenceData.MindaEnums.FirstOrDefault(x => x.Type == MindaEnumType.ProductionType && (x.Value.ToString() == productionType.ToString() || x.Description == productionType.ToString()));
                if (type != null)
                {
                    rows.Add(new HoldingPenEventDataRow("Production type", type.Description));
                }
                else
                {
                    rows.Add(new HoldingPenEventDataRow("Production type", "Unknown"));
                }
            }

            if (eventData.TryGetValue("NaitLocationNumber", out var naitLocation)
            && naitLocation != null)
            {
                // Same unboxing rule as in EventDataRows: only a boxed long is accepted.
                var naitLocationNumber = (long)naitLocation;
                var thisServerLocation = referenceData.NaitDetails.NaitLocations.FirstOrDefault(x => x.NaitLocationNumber == naitLocationNumber);

                // Same precedence as the detail rows: the default location wins over a friendly
                // name from the list.
                if (naitLocationNumber == referenceData.NaitDetails.DefaultNaitLocation)
                {
                    rows.Add(new HoldingPenEventDataRow("NAIT location", $"{naitLocationNumber}" + "\nMy NAIT location"));
                }
                else if (thisServerLocation != null)
                {
                    rows.Add(new HoldingPenEventDataRow("NAIT location", $"{naitLocationNumber}" + "\n" + thisServerLocation.FriendlyName));
                }
                else
                {
                    rows.Add(new HoldingPenEventDataRow("NAIT location", naitLocationNumber.ToString()));
                }
            }

            // Unlike the other keys here, a present but null AssistanceLevel still adds a row with
            // the Unknown description.
            if (eventData.TryGetValue("AssistanceLevel", out var assistanceLevel))
            {
                if (assistanceLevel == null)
                {
                    rows.Add(new HoldingPenEventDataRow("Assistance", AssistanceLevel.Unknown.Description()));
                }
                else
                {
                    if (Enum.TryParse<AssistanceLevelDTO>(assistanceLevel.ToString(), out var typedAssistanceLevel))
                    {
                        rows.Add(new HoldingPenEventDataRow("Assistance", typedAssistanceLevel.Description()));
                    }
                }
            }

            if (eventData.TryGetValue("Note", out var note) && note != null)
            {
                // Same quote escaping, trimming and line-break collapsing as the detail rows.
                var calvingNote = Regex.Replace((note.ToString() ?? "").Replace("'", "\\'").Trim(), @"[\r\n]+", " ");
                rows.Add(new HoldingPenEventDataRow("Calving notes", calvingNote));
            }

            if (eventData.TryGetValue("Comments", out var comments)
                && comments != null)
            {
                var commentsArray = JsonConvert.DeserializeObject<object[]>(comments.ToString());
                var commentsText = string.Join("\n", commentsArray.Select(x => 
                { 
                    Enum.TryParse(x.ToString(), out CommentCodeDTO typedComment); 
                    return typedComment.Description();
                }));

                // An empty array joins to an empty string, so "[]" gives no Comments row here,
                // whereas EventDataRows would add one with an empty value.
                if (!string.IsNullOrEmpty(commentsText))
                {
                    rows.Add(new HoldingPenEventDataRow("Comments", commentsText));
                }
            }

            return rows;
        }
    }
}
