/*
 * A plain record holding billing-instructions text for an entity.
 */
namespace framework_business
{
    public class oBillingInstructions
    {
        public int recId { get; set; }
        public int entityId { get; set; }
        public string billingInstructions { get; set; }
    }
}
