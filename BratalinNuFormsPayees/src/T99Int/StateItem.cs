/*
 * Holds one per-state entry: a code, an identifier, a wages amount and a withheld amount, with
 * ToString printing all four as "Name = value" pairs.
 */
namespace Bratalin.NuForms.Payees.T99Int
{
    public class StateItem
    {
        public string StateCode { get; set; }

        public string StateId { get; set; }

        public decimal Wages { get; set; }

        public decimal Withheld { get; set; }

        public override string ToString()
        {
            return string.Format("StateCode = {0}, StateId = {1}, Wages = {2}, Withheld = {3}", StateCode, StateId, Wages, Withheld);
        }
    }
}
