/*
 * Stores a cow picked for mating, keyed by and linked one-to-one to its Animal, and builds a short
 * status text from that animal's latest mating and heat dates.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.Model;

public class CowToMate
{
    [PrimaryKey]
    [ForeignKey(typeof(Animal))]
    public int AnimalKey { get; set; }

    public string AnimalDisplayID { get; set; }

    public DateTime DateAdded { get; set; }

    public string AnimalGroupBPNumber { get; set; }

    [OneToOne]
    public Animal Animal { get; set; }

    [Ignore]
    public string Information
    {
        get
        {
            var output = string.Empty;

            // Requires Animal to be loaded. Days are counted between calendar dates, so any time
            // today gives "Mated today", yesterday gives "Mated 1 day ago" and three days back
            // gives "Mated 3 days ago".
            var lastMatingDate = Animal.GetLastMatingDateUnconfirmed();
            if (lastMatingDate != null)
            {
                var daysSinceLastMated = (DateTime.Now.Date - lastMatingDate.Value.Date).Days;
                if (daysSinceLastMated == 0) output += "Mated today" + Environment.NewLine;
                else output += $"Mated {daysSinceLastMated} day{(daysSinceLastMated > 1 ? "s" : string.Empty)} ago" + Environment.NewLine;
            }

            // The heat line follows the mating line's newline and adds none itself; with neither
            // date the text is empty.
            var lastHeatDate = Animal.GetLastHeatDateUnconfirmed();
            if (lastHeatDate != null)
            {
                var daysSinceLastHeat = (DateTime.Now.Date - lastHeatDate.Value.Date).Days;
                if (daysSinceLastHeat == 0) output += $"Heat today";
                else output += $"Heat {daysSinceLastHeat} day{(daysSinceLastHeat > 1 ? "s" : string.Empty)} ago";
            }

            return output;
        }
    }
}
