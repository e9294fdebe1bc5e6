/// <summary>
/// Pairs a produced item with its seconds-until-ready, both fixed at construction.
/// </summary>
public class ProductionQueueSlotData
{
    private int _readyInSeconds;
    private ItemSO _producedItem;

    public ProductionQueueSlotData(ItemSO producedItem, int readyInSeconds) { 
        _producedItem= producedItem;
        _readyInSeconds = readyInSeconds;
    }
}
