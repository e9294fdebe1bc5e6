/*
 * Shows a fixed-capacity production queue as child UI objects, with filled ProdQueueSlot entries
 * ahead of empty placeholder prefabs. Initialize rebuilds the children from server data and
 * restarts a once-per-second tick over the filled slots. Line slots registered through
 * AddProdLineSlot call OnProdStart when a drag ends. A successful start deducts ingredients
 * locally, swaps a placeholder for a new slot, grants experience and raises OnProductionStarted. A
 * collected slot is dropped from the list, a placeholder is appended and the inventory is
 * credited.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Proyecto26;
using UnityEngine;

public class ProdQueue : MonoBehaviour
{
    [SerializeField] private ProdQueueSlot _prodQueueSlotPrefab;
    [SerializeField] private GameObject _prodQueueEmptySlotPrefab;
    /// <summary>
    /// Raised after a successful start with the server response and the line's occupation
    /// experience; static, so listeners need no queue reference.
    /// </summary>
    public delegate void ProductionStarted(ProdStartResponse prodStartResponse, int expGained);
    public static event ProductionStarted OnProductionStarted;
    private WorldProps _worldProps;
    private HeroInventory _heroInventory;
    private List<ProdLineSlot> _prodLineSlots;
    private List<ProdQueueSlot> _productionQueueSlots;
    private int _totalSlots;
    private int _freeSlots;

    private void Awake() 
    {
        _worldProps = WorldProps.Instance;
        _heroInventory = HeroInventory.Instance;
        _prodLineSlots = new();
        _productionQueueSlots = new();
    }
    public void Initialize(List<ProdQueueItem> productionQueue, int queueCapacity)
    {
        // Destroy is deferred to the end of the frame, so the old children stay under the
        // transform until then.
        ClearQueue();
        _totalSlots = queueCapacity;
        _freeSlots = _totalSlots;

        foreach(var prodQueueItem in productionQueue)
        {
            initializeSlot(prodQueueItem);
        }

        // Placeholders fill whatever capacity resolved items leave: capacity 5 with 2 resolved
        // items gives 3 empty slots; items with no ItemSO take no slot.
        for (int i = 0; i < _freeSlots; i++)
        {
            Instantiate(_prodQueueEmptySlotPrefab, transform);
        }

        // The loop of an earlier call is stopped first, so one loop runs at a time.
        StopAllCoroutines();
        StartCoroutine(UpdateQueueCoroutine());
    }
    IEnumerator UpdateQueueCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            UpdateQueue();
        }
    }

    private void UpdateQueue()
    {
        foreach (var prod_slot in _productionQueueSlots) {
            prod_slot.DecreaseTimeRemainingByOneSecond();
        }
    }
    /// <summary>
    /// Returns null without touching the counters when the id has no ItemSO; otherwise the slot is
    /// appended as the last child.
    /// </summary>
    private ProdQueueSlot initializeSlot(ProdQueueItem prodQueueItem)
    {
        
        ItemSO itemSO = _worldProps.getItemById(prodQueueItem.item_id);
        if (itemSO != null) 
        {
            ProdQueueSlot prodQueueSlot = Instantiate(_prodQueueSlotPrefab, transform);
            prodQueueSlot.Initialize(itemSO, prodQueueItem);
            prodQueueSlot.OnItemCollected += HandleCollected;
            _freeSlots--;
            _productionQueueSlots.Add(prodQueueSlot);
            return prodQueueSlot;
        }
        return null;
    }

    /// <summary>
    /// The slot has already destroyed itself; the new placeholder goes last, keeping filled slots
    /// ahead of empty ones.
    /// </summary>
    private void HandleCollected(ProdQueueSlot prodQueueSlot, ItemSO item, HeroItem heroItem, int quantity)
    {
        _productionQueueSlots.Remove(prodQueueSlot);
        _freeSlots++;
        Instantiate(_prodQueueEmptySlotPrefab, transform);
        Debug.Log("collected: " + item.guid + " x"+quantity);
        _heroInventory.amendHeroInventoryByHeroItem(heroItem, quantity);
    }
    public void ClearQueue()
    {
        _productionQueueSlots.Clear();
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
    }

    public void AddProdLineSlot(ProdLineSlot prodLineSlot)
    {
        _prodLineSlots.Add(prodLineSlot);
        // Assignment replaces any callback the line slot held before.
        prodLineSlot.dragEndedCallback = OnProdStart;
    }
   
    private void OnProdStart(ProdLineSlot prodLineSlot)
    {
        Debug.Log("Prod start, item GUID: "+prodLineSlot.prodLine.produced.guid);
        var helper = new RequestHelper
        {
            Uri = Globals.apiBasePath + "/production/start-production",
            Params = new Dictionary<string, string>
            {
                { "item_id", prodLineSlot.prodLine.produced.guid },
            },
            EnableDebug = true,
        };

        RestClient.Post(helper)
            .Then(res =>
            {
                Debug.Log(res.Text);
                var prodStartResponse = JsonConvert.DeserializeObject<ProdStartResponse>(res.Text);
                if (prodStartResponse.success)
                {
                    Debug.Log("Prod started OK.");
                    // Reduce amounts from HeroInventory, but we don't call /heroes/sync-inventory
                    _heroInventory.amendHeroInventoryByItemId(prodLineSlot.prodLine.ingredient1.guid, -1 * prodLineSlot.prodLine.ingredient1Quantity);
                    if (prodLineSlot.prodLine.ingredient2Quantity > 0)
                        _heroInventory.amendHeroInventoryByItemId(prodLineSlot.prodLine.ingredient2.guid, -1 * prodLineSlot.prodLine.ingredient2Quantity);
                    if (prodLineSlot.prodLine.ingredient3Quantity > 0)
                        _heroInventory.amendHeroInventoryByItemId(prodLineSlot.prodLine.ingredient3.guid, -1 * prodLineSlot.prodLine.ingredient3Quantity);

                    // Removes the last child, a placeholder at the end, before the new slot takes
                    // a place.
                    Destroy(transform.GetChild(_totalSlots - 1).gameObject);
                    // Add to UI the production item slot
                    var prodQueueSlot = initializeSlot(prodStartResponse.producedItem);
                    Debug.Log("_totalSlots: "+_totalSlots);
                    Debug.Log("_freeSlots: "+_freeSlots);
                    // Puts the new slot right after the existing filled ones: capacity 5 with 2
                    // filled, _freeSlots drops from 3 to 2 in initializeSlot, giving index 5 - 2 -
                    // 1 = 2.
                    prodQueueSlot.transform.SetSiblingIndex(_totalSlots - _freeSlots - 1);
                    Debug.Log("Adding occupation EXP: "+prodLineSlot.prodLine.occupationExp);
                    OnProductionStarted?.Invoke(prodStartResponse, prodLineSlot.prodLine.occupationExp);
                    Debug.Log("Adding hero EXP: " + prodLineSlot.prodLine.heroExp);
                    HeroStats.Instance.AddExp(prodLineSlot.prodLine.heroExp);
                    HeroStats.Instance.updateNumericStat("baggage_taken",prodStartResponse.baggage_taken);
                }
                else
                {
                    Debug.Log("Prod not started. Error: " + prodStartResponse.message);
                    UIManager.Instance.ShowInfoBubble(prodStartResponse.message);
                }
                // Runs on both branches; the Catch path only logs and shows the player nothing.
                RestClient.ClearDefaultParams();
                return;
            })
            .Catch(err => {
                Debug.Log(err.Message);
                return;
            });
    }
}
