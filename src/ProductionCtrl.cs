using System.Collections.Generic;
using Newtonsoft.Json;
using Proyecto26;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Production panel: the lines a production location offers at the hero's level in its
/// occupation, each handed to the queue that a line is dragged onto, and the hero's queue as the
/// server holds it.
/// </summary>
public class ProductionCtrl : MonoBehaviour
{
    [SerializeField] Transform _prodLinesWrapper;
    [SerializeField] TextMeshProUGUI _title;
    [SerializeField] ProdLineSlot _prodLineSlotPrefab;
    [SerializeField] ProdQueue _prodQueue;

    void Start()
    {
        transform.Find("Top Bar/CloseButton").gameObject.GetComponent<Button>().onClick.AddListener(HidePanel);
        // The panel hides itself after wiring in Start, so it must begin active in the scene.
        HidePanel();
    }

    private void HidePanel()
    {
        gameObject.SetActive(false);
    }

    public void loadLocation(Location foundLocation)
    {
        ProductionLocationSO productionSO = (ProductionLocationSO)foundLocation.locationSO;

        gameObject.SetActive(true);
        _title.text = productionSO.name;

        // Each line holds its product in the field its producedType names, e.g. produced_Tool for
        // a Tool.
        foreach (ProductionLineSO prodLine in productionSO.GetAllProductionLines())
        {
            prodLine.produced = (ItemSO)typeof(ProductionLineSO).GetField("produced_" + prodLine.producedType).GetValue(prodLine);
        }
        int occupationLevel = getOccupationLevel(productionSO.GetOccupation());

        foreach (Transform child in _prodLinesWrapper)
        {
            Destroy(child.gameObject);
        }
        foreach (ProductionLineSO prodLine in productionSO.GetAvailableProductionLines(occupationLevel))
        {
            ProdLineSlot prodLineSlot = Instantiate(_prodLineSlotPrefab, _prodLinesWrapper);
            prodLineSlot.loadProductionLineData(prodLine, occupationLevel);
            _prodQueue.AddProdLineSlot(prodLineSlot);
        }

        RestClient.Get(Globals.apiBasePath + "/production/production-queue").Then(res =>
        {
            Debug.Log(res.Text);
            var prodQueueResponse = JsonConvert.DeserializeObject<ProdQueueResponse>(res.Text);
            _prodQueue.Initialize(prodQueueResponse.queue, prodQueueResponse.queue_capacity);
        });
    }

    /// <summary>
    /// 0 while the occupation is not learned, then 1 from its first experience point and one more
    /// each 100 points, as a learned occupation starts with 1 experience and its next level at 100.
    /// </summary>
    private int getOccupationLevel(OccupationSO occupation)
    {
        int exp = HeroOccupations.Instance.getAllOccupations().GetValueOrDefault(occupation.guid);
        return exp <= 0 ? 0 : 1 + exp / 100;
    }
}
