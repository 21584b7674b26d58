// Stand-in for the front application's API (see README).
using Resto.Front.Api.Data.Common;

namespace Resto.Front.Api.Data.Payments
{
    public class PaymentType : Entity
    {
    }

    public class DonationType : Entity
    {
    }

    public class DiscountCard : Entity
    {
    }
}
