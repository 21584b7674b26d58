// Stand-in for the front application's API (see README).
using Resto.Front.Api.Data.Common;

namespace Resto.Front.Api.Data.Organization
{
    public class Restaurant : FrontObject
    {
        public string Name { get; set; }
    }

    public class TerminalsGroup : Entity
    {
    }

    public class CafeSession : Entity
    {
    }
}
