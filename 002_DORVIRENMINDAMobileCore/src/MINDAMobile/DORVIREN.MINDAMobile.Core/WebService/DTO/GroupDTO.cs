/*
 * Carries a group between the mobile app and the web service. GroupDTO copies a
 * GroupWithAnimalKeys field by field, including its animal keys. GroupUploadedResponse reports
 * back the rule id, set id, name, response code and error text for an uploaded group.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class GroupDTO
    {
        public GroupDTO() {}
        public GroupDTO(GroupWithAnimalKeys group)
        {
            Id = group.Id;
            RuleId = group.RuleId;
            Name = group.Name;
            // The explicit cast carries the value across by number, not by name, so the source
            // type and SetType must keep the same numbering for each kind.
            Type = (SetType)group.Type;
            AnimalKeys = group.AnimalKeys;
            CreatedById = group.CreatedById;
            ModifiedById = group.ModifiedById;
        }
        
        [DataMember]
        public Guid? Id { get; set; }

        [DataMember]
        public int? RuleId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public SetType Type { get; set; }

        [DataMember]
        public List<int> AnimalKeys { get; set; }

        [DataMember]
        public int CreatedById { get; set; }

        [DataMember]
        public int ModifiedById { get; set; }
    }

    [DataContract]
    public class GroupUploadedResponse
    {
        [DataMember]
        public int? RuleId { get; set; }

        /// <summary>
        /// SetId and RuleId are nullable, so a response can carry either, both or neither.
        /// </summary>
        [DataMember]
        public Guid? SetId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public GroupUploadedResponseCode ResponseCode { get; set; }

        [DataMember]
        public string Error { get; set; }
    }
}
