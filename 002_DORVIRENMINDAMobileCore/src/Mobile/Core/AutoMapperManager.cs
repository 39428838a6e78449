using AutoMapper;

namespace DORVIREN.MINDAMobile.Core
{
    /// <summary>
    /// Holds the app's one AutoMapper mapper, configured with the app's mapping profile.
    /// </summary>
    public class AutoMapperManager
    {
        public IMapper Mapper { get; }

        public AutoMapperManager()
        {
            var configuration = new MapperConfiguration(cfg => cfg.AddProfile<AppMappingProfile.EventMappingProfile>());
            Mapper = configuration.CreateMapper();
        }
    }
}
