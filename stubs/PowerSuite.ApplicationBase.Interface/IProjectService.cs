// Stand-in for the FDT host's application base interfaces, used by 014: the project service
// contract the host hands to its modules. 014 calls none of its members.
namespace PowerSuite.ApplicationBase.Interface.Services
{
    public interface IProjectService
    {
    }
}
