// Stand-in for dSPACE's bus data importer helper (dSPACE.Common.BusData.Importer.Helper), not the real library.
using System.Text.RegularExpressions;
using System.Xml;
using dSPACE.Common.BusData.Importer.Interfaces;

namespace dSPACE.Common.BusData.Importer.Helper
{
    public static class BusDataImporterHelper
    {
        /// <summary>Format, version and support of a bus data file, read from its root element only.</summary>
        public static IBusDataFileInformation GetFileInfo(string path)
        {
            try
            {
                using XmlReader reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore });
                reader.MoveToContent();
                if (reader.LocalName == "AUTOSAR" && reader.NamespaceURI == ArxmlImporter.Ar.NamespaceName)
                {
                    // AUTOSAR_4-3-0.xsd names version 4.3.0; schemas since R4.3.1 are numbered, AUTOSAR_00049.xsd names 00049
                    Match version = Regex.Match(reader.GetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance") ?? string.Empty, @"AUTOSAR_(?:(\d+)-(\d+)-(\d+)|(\d{5}))\.xsd");
                    string fileVersion = version.Groups[4].Success ? version.Groups[4].Value : $"{version.Groups[1]}.{version.Groups[2]}.{version.Groups[3]}";
                    return new FileInformation(EBusFileFormat.AUTOSAR, version.Success ? fileVersion : string.Empty, EFileSupportInfo.Supported);
                }
                if (reader.LocalName == "FIBEX")
                {
                    return new FileInformation(EBusFileFormat.FIBEX, reader.GetAttribute("VERSION") ?? string.Empty, EFileSupportInfo.NotSupported);
                }
            }
            catch (XmlException)
            {
            }
            return new FileInformation(EBusFileFormat.Undefined, string.Empty, EFileSupportInfo.Undefined);
        }

        private record FileInformation(EBusFileFormat FileFormat, string FileVersion, EFileSupportInfo FileSupportInfo) : IBusDataFileInformation;
    }
}
