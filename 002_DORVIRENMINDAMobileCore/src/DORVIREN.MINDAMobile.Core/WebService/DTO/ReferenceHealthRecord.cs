/*
 * Keeps a health record's payload as raw JSON text and parses it into a ReferenceHealthRecordDTO
 * on the first read of Data, caching the result.
 */
using System;
using System.Net.NetworkInformation;
using Newtonsoft.Json;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    public class ReferenceHealthRecord
    {
        public ReferenceHealthRecord() { }

        public ReferenceHealthRecord(Guid id, string bpNumber, object data)
        {
            HealthRecordId = id;
            AnimalGroupBpNumber = bpNumber;
            // The payload is stored through ToString, so data must be non-null and its string form
            // must be JSON that Data can parse.
            DataRaw = data.ToString();
        }

        public Guid HealthRecordId { get; set; }

        public string AnimalGroupBpNumber { get; set; }

        public string DataRaw { get; set; }

        private ReferenceHealthRecordDTO _data;
        public ReferenceHealthRecordDTO Data
        {
            get
            {
                // Parsing happens only while the cache is empty. Later changes to DataRaw are not
                // seen, and a payload that parses to null is parsed again on each read.
                if (_data == null)
                {
                    _data = JsonConvert.DeserializeObject<ReferenceHealthRecordDTO>(DataRaw);
                }

                return _data;
            }
        }
    }
}
