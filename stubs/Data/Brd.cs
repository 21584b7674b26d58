// Stand-in for the front application's API (see README).
using Resto.Front.Api.Data.Common;

namespace Resto.Front.Api.Data.Brd
{
    public class Street : Entity
    {
        public int Revision { get; set; }
    }

    public class Reserve : Entity
    {
        public int Revision { get; set; }
    }

    public class Client : Entity
    {
        public int Revision { get; set; }
    }

    public class Region : Entity
    {
    }

    public class City : Entity
    {
    }

    public class MarketingSource : Entity
    {
    }

    public class DeliveryCancelCause : Entity
    {
    }

    public class DeliverySettings : FrontObject
    {
    }
}
