// Stand-in for dSPACE's bus data importer (dSPACE.Common.BusData.Importer), not the real library.
using dSPACE.Common.BusData.Importer.Interfaces;
using dSPACE.Common.BusData.Model;
using dSPACE.Common.BusData.Model.Interfaces;

namespace dSPACE.Common.BusData.Importer
{
    public static class BusDataImporterFactory
    {
        public static IModel CreateEmptyDataModel() => new Model.Model();

        public static IBusDataImporter CreateBusDataImporter(IModel model, EProtocol protocol) => new ArxmlImporter((Model.Model)model);

        public static IBusDataImporter CreateBusDataImporter(IModel model, EProtocol[] protocols) => new ArxmlImporter((Model.Model)model);
    }
}
