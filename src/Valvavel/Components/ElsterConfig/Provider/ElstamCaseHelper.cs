/*
 * Tells whether the data server holds any cases of four tax types: ElsterKappKSt1,
 * ElsterKappKSt21, ElsterKappKSt6 and ElsterKappKSt8. The four counts are fetched on the first
 * call and their sum is cached in the instance. Later calls reuse that sum without querying again,
 * even when a different data server is passed.
 */
using Lannetra.Components.Elster.DataProvider;
using Lannetra.Components.Elster.DataServer;
using Lannetra.Components.Elster.DbDeclarations;
using Lannetra.Components.ElsterInternals;

namespace Valvavel.Components.ElsterConfig.Provider
{
    class ElstamCaseHelper
    {
        private int? _numberOfItems;

        public bool ElstamCasesExist(IDataServer dataServer)
        {
            if (!_numberOfItems.HasValue)
            {
                int numberOfItemsKst1 = GetNumberOfElstamCases(dataServer, ElsterDbDeclarations.TaxType.ElsterKappKSt1);
                int numberOfItemsKst21 = GetNumberOfElstamCases(dataServer, ElsterDbDeclarations.TaxType.ElsterKappKSt21);
                int numberOfItemsKst6 = GetNumberOfElstamCases(dataServer, ElsterDbDeclarations.TaxType.ElsterKappKSt6);
                int numberOfItemsKst8 = GetNumberOfElstamCases(dataServer, ElsterDbDeclarations.TaxType.ElsterKappKSt8);

                // For example, counts of 0, 2, 0 and 1 store 3, so every later call returns true.
                _numberOfItems = numberOfItemsKst1 + numberOfItemsKst21 + numberOfItemsKst6 + numberOfItemsKst8;
            }

            return _numberOfItems > 0;
        }

        private static int GetNumberOfElstamCases(IDataServer dataServer, ElsterDbDeclarations.TaxType elstamTaxType)
        {
            string guidString;
            int numberOfItems;
            // Only the count output is used; the GUID list output is discarded.
            dataServer.GetGuidListWithTaxType(elstamTaxType, string.Empty, out guidString, out numberOfItems);
            return numberOfItems;
        }
    }
}
