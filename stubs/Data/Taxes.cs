// Stand-in for the front application's API (see README).
using Resto.Front.Api.Data.Common;

namespace Resto.Front.Api.Data.Taxes
{
    public class TaxCategory : Entity
    {
    }
}
