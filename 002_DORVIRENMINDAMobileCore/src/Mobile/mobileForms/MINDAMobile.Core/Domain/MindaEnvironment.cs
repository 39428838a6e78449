/*
 * Environments fixed at 0 to 3; Test11UITestMock, at 0, is the default, not Production.
 */
namespace DORVIREN.MINDAMobile.Core.Domain
{
    public enum MindaEnvironment
    {
        Test11UITestMock = 0,
        Test11 = 1,
        Acceptance = 2,
        Production = 3,
    }
}
