// Stand-in for the front application's API (see README).
using Resto.Front.Api.Data.Common;

namespace Resto.Front.Api.Data.Security
{
    public class User : Entity
    {
        public string Type { get; set; }
    }

    public class Role : Entity
    {
    }
}
