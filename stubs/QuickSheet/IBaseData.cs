// Stand-in for QuickSheet's data interfaces (UnityQuickSheet): a spreadsheet row with its ID and a data set of rows. Plain stand-in, not the product.
namespace UnityQuickSheet
{
    public interface IBaseData
    {
        string ID { get; }
    }

    public interface IBaseDataSet<TData> where TData : IBaseData
    {
        TData[] DataArray { get; }

        bool TryLoad(TData defaultTuple, TData[] additiveData);

        string GetWorksheetName();
    }
}
