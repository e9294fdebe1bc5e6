using System.Collections.Generic;

/// <summary>
/// An item being produced. id is the production's id (produced_item_id in requests) and
/// ready_in_seconds the time left, zero or less when it is ready.
/// </summary>
[System.Serializable]
public class ProdQueueItem
{
    public int id;
    public string item_id;
    public int quantity;
    public int ready_in_seconds;
}

/// <summary>
/// Reply of POST /production/start-production.
/// </summary>
[System.Serializable]
public class ProdStartResponse
{
    public bool success;
    public ProdQueueItem producedItem;
    public int baggage_taken;
    public string message;
}

/// <summary>
/// Reply of /production/collect-produced and /production/speed-up-production. success means the
/// item was delivered into heroItem; speedup_success means it was only made ready to collect.
/// </summary>
[System.Serializable]
public class CollectProducedResponse
{
    public bool success;
    public bool speedup_success;
    public int quantity;
    public int new_mm;
    public int baggage_taken;
    public HeroItem heroItem;
    public string message;
}

/// <summary>
/// Reply of GET /production/production-queue: the hero's queue and how many entries it can hold.
/// </summary>
[System.Serializable]
public class ProdQueueResponse
{
    public List<ProdQueueItem> queue;
    public int queue_capacity;
}
