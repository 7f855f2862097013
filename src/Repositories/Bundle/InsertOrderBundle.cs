/*
 * Carries per-order insert flags; kitchen and order printing default to on, the other flags to
 * off.
 */
namespace POPsAPI.Repositories.Bundle
{
    public class InsertOrderBundle
    {
        public string PosID { get; set; }
        public bool PrintKitchen { get; set; } = true;
        public bool ReOrder { get; set; }
        public bool ForceRePrintWholeOrderInKitchen { get; set; }
        public bool PrintOrder { get; set; } = true;
    }
} 
