using System.IO;
using AcaSupport;

namespace AcaPreparer
{
    /// <summary>
    /// The company's database file (.eaca): its Document is the serialized AcaDoc, kept as text.
    /// </summary>
    public class AcaFile
    {
        public string Document { get; set; }

        public static AcaFile Load(string path)
        {
            return new AcaFile { Document = File.ReadAllText(path) };
        }

        public static AcaFile CreateAcaFile(AcaDoc acaDoc)
        {
            return new AcaFile { Document = AcaDoc.Serialize(acaDoc) };
        }

        /// <summary>
        /// Writes the file's document to path, replacing what is there.
        /// </summary>
        public static void UpdateAcaFile(AcaFile acaFile, string path)
        {
            File.WriteAllText(path, acaFile.Document);
        }
    }
}
