/*
 * Groups production figures for the web service: latest and previous herd test results, current
 * and previous season lactation data, and a list of somatic cell count results.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class ProductionDTO
    {
        [DataMember]
        public HerdTestResultDTO LatestTestResults { get; set; }

        [DataMember]
        public HerdTestResultDTO PreviousTestResults { get; set; }

        [DataMember]
        public LactationDTO SeasonToDateResults { get; set; }

        [DataMember]
        public LactationDTO PreviousSeasonResults { get; set; }

        [DataMember]
        public IEnumerable<SccResultDTO> SccResults { get; set; }
    }
}
