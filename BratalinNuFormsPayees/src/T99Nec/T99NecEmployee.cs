/*
 * Extends Payee with two decimal amounts, an IsDirectSales flag and a StateItems list that the
 * constructor starts empty.
 */
namespace Bratalin.NuForms.Payees.T99Nec
{
    public class T99NecEmployee : Payee
    {
        public decimal NecFederalWithheld { get; set; }

        public decimal NecNonemployee { get; set; }

        public StateItems StateItems { get; set; }

        public bool IsDirectSales { get; set; }

        public T99NecEmployee()
        {
            StateItems = new StateItems();
        }
    }
}
