/*
 * One breed share of an animal, given in sixteenths.
 */
using System.Runtime.Serialization;
using System;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class BreedPortionDTO
    {
        [DataMember]
        public string BreedCode { get; set; }

        [DataMember]
        public int Sixteenths { get; set; }

        public override string ToString()
        {
            // Joins the code and count with no separator. For example, code "F" with 8 gives "F8".
            return String.Format("{0}{1}", this.BreedCode, this.Sixteenths);
        }
    }
}
