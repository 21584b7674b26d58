// Stand-in for the front application's API (see README).
using Resto.Front.Api.Data.Common;

namespace Resto.Front.Api.Data.Organization.Sections
{
    public class RestaurantSection : Entity
    {
    }

    public class Table : Entity
    {
    }
}
