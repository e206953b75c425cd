namespace Ini
{
    /// <summary>
    /// One INI file to write values into, under the name PromoManager uses.
    /// </summary>
    public class IniFile : AcaSupport.Ini
    {
        public IniFile(string path)
            : base(path)
        {
        }

        public void IniWriteValue(string section, string key, string value)
        {
            WriteValue(section, key, value);
        }
    }
}
