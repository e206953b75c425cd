/*
 * Extends Payee with fourteen decimal amount properties, an IsDirectSales flag and a StateItems
 * list of per-state entries.
 */
namespace Bratalin.NuForms.Payees.T99Misc
{
    public class T99MiscEmployee : Payee
    {
        public decimal MiscRents { get; set; }

        public decimal MiscRoyalties { get; set; }

        public decimal MiscOtherIncome { get; set; }

        public decimal MiscFederalWithheld { get; set; }

        public decimal MiscFishing { get; set; }

        public decimal MediWithheld { get; set; }

        public decimal MiscMedical { get; set; }

        public decimal MiscSubstitute { get; set; }

        public decimal MiscCropInsurance { get; set; }

        public decimal MiscGoldenParachute { get; set; }

        public decimal MiscNonqualifiedComp { get; set; }

        public decimal MiscFishResale { get; set; }

        public decimal MiscAttorney { get; set; }

        public decimal Misc409ADeferrals { get; set; }

        public bool IsDirectSales { get; set; }

        public StateItems StateItems { get; set; }

        /// <summary>
        /// The constructor starts StateItems as an empty list so entries can be added at once;
        /// because the setter is public, the list can later be replaced.
        /// </summary>
        public T99MiscEmployee()
        {
            StateItems = new StateItems();
        }
    }
}
