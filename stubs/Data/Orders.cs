// Stand-in for the front application's API (see README).
using Resto.Front.Api.Data.Common;

namespace Resto.Front.Api.Data.Orders
{
    public class Order : Entity
    {
        public int Revision { get; set; }
    }

    public class OrderType : Entity
    {
    }

    public class RemovalType : Entity
    {
    }

    public class DiscountType : Entity
    {
    }
}
