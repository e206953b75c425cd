using Bratalin.NuForms.Interfaces.Payees;

namespace Bratalin.NuForms.Payees
{
    /// <summary>
    /// Base payee record: the name, TIN and address parts that the calculators read by name.
    /// CompanyName and Rin are Name and Tin under the names some calculators read them by.
    /// </summary>
    public class Payee : Entity, IPayee
    {
        public string FirstName { get; set; }
        public string MiddleInitial { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Organization name, printed after or instead of the personal name.
        /// </summary>
        public string Name { get; set; }
        public string CompanyName { get { return Name; } set { Name = value; } }
        public string Tin { get; set; }
        public string Rin { get { return Tin; } set { Tin = value; } }
        public string TinType { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string ZipExt { get; set; }
        /// <summary>
        /// Checkbox codes read by the 1099-K calculators.
        /// </summary>
        public string PayerEntityType { get; set; }
        public string ReportTransactionType { get; set; }
    }
}
