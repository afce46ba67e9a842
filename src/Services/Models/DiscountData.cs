/*
 * Holds an order's discount and surcharge percents, both zero by default.
 */
namespace Brarovo.Front.Api.PrideNix.Services.Models
{
    public class DiscountData
    {
        public decimal DiscountPercent { get; set; }

        public decimal SurchargePercent { get; set; }
    }
}
