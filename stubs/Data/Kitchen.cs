// Stand-in for the front application's API (see README).
using System;
using Resto.Front.Api.Data.Common;

namespace Resto.Front.Api.Data.Kitchen
{
    public class KitchenOrder : Entity
    {
        public Guid BaseOrderId { get; set; }
    }
}
