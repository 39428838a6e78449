/*
 * Names the environments the code can run against, each with an explicit integer value.
 */
namespace DORVIREN.MINDASuite.Core.Services
{
    public enum MindaEnvironment
    {
        Development = 0,
        Test = 1,
        Acceptance = 2,
        Production = 3,
        Mock = 4,
        Broken = 5,
    }
}
