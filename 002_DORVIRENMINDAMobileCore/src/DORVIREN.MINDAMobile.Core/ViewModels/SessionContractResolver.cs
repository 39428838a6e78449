using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Reflection;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// Contract resolver used when loading and storing session objects.
    /// It honours a ShouldDeserialize{PropertyName} method on the declaring type when deciding whether to deserialise a property
    /// </summary>
    public class SessionContractResolver : DefaultContractResolver
    {
        public static readonly SessionContractResolver Instance = new SessionContractResolver();

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            MethodInfo shouldDeserializeMethodInfo =
                member.DeclaringType.GetMethod("ShouldDeserialize" + member.Name);
            if (shouldDeserializeMethodInfo != null)
            {
                property.ShouldDeserialize = (o => (bool)shouldDeserializeMethodInfo.Invoke(o, null));
            }
            return property;
        }
    }
}
