// Stand-in for the front application's API (see README).
using Resto.Front.Api.Data.Common;

namespace Resto.Front.Api.Data.Assortment
{
    public class Product : Entity
    {
    }

    public class ProductSize : Entity
    {
    }

    public class ProductScale : Entity
    {
    }

    public class ProductGroup : Entity
    {
    }

    public class ProductCategory : Entity
    {
    }

    public class PriceCategory : Entity
    {
    }

    public class CompoundItemTemplate : Entity
    {
    }
}
