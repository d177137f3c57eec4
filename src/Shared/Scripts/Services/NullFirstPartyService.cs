
/*
 * Implements IFirstPartyService with a GetClientId that returns null.
 */
namespace Shared.Scripts.Services
{
    public class NullFirstPartyService : IFirstPartyService
    {
        public string GetClientId()
        {
            return null;
        }
    }
}
