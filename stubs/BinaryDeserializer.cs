// Stand-in for the document platform's document model and its deserializer, which can't be had
// here (see README.md): only the members that the export reads. Its binary format is the UTF-8
// XML of an EDocument as XmlSerializer writes it; other bytes throw.
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using eDocument.DOM;

namespace eDocument.Core
{
    public static class BinaryDeserializer
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(EDocument));

        public static EDocument Deserialize(byte[] binary)
        {
            using (var stream = new MemoryStream(binary))
                return (EDocument)Serializer.Deserialize(stream);
        }
    }
}

namespace eDocument.DOM
{
    public class EDocument
    {
        public DublinCoreMeta DublinCoreMeta { get; set; }
    }

    public class DublinCoreMeta
    {
        public LosSubject LosSubject { get; set; }
    }

    public class LosSubject
    {
        public List<LosSubjectItem> LosSubjectItems { get; set; }
    }

    public class LosSubjectItem
    {
        public string Caption { get; set; }
    }
}
