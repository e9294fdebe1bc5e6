/*
 * Shows a production recipe as a slot that can be dragged onto an object tagged ProdQueue.
 * loadProductionLineData adds up to three ingredient rows and clears _productionPossible if any
 * ingredient is short or the occupation level is too low. It then dims the slot. Pressing creates
 * a ghost copy that follows the mouse. Releasing over the queue destroys the ghost and reports
 * this slot through dragEndedCallback. Every pointer handler does nothing when production is not
 * possible.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ProdLineSlot : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    [SerializeField] ProdLineIngredient prodLineIngredientPrefab;
    [SerializeField] Image producedImage;
    [SerializeField] Transform ingredient1Wrapper;
    [SerializeField] Transform ingredient2Wrapper;
    [SerializeField] Transform ingredient3Wrapper;
    [SerializeField] TextMeshProUGUI reqLvl;
    [SerializeField] Image quantityBg;
    [SerializeField] TextMeshProUGUI quantityText;

    const string PROD_QUEUE_TAG = "ProdQueue";

    /// <summary>
    /// The ghost copy; it is destroyed on the next press, on release, or when this slot is
    /// destroyed, so at most one exists per slot.
    /// </summary>
    private ProdLineSlot _dragged;
    public ProductionLineSO prodLine { get; private set; }

    private CanvasGroup _canvasGroup;

    public delegate void DragEndedDelegate(ProdLineSlot prodLineSlot);
    /// <summary>
    /// Invoked with the original slot, not the ghost, and only when the release lands on a
    /// ProdQueue-tagged object.
    /// </summary>
    public DragEndedDelegate dragEndedCallback;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!_productionPossible) return;
        if (_dragged != null)
        {
            {
                Destroy(_dragged.gameObject);
            }
        }

        // This needs the slot to have at least four ancestors; with fewer, the chain reaches a
        // null parent and throws.
        var parent = gameObject.transform.parent.parent.parent.parent;
        _dragged = Instantiate(this, parent);
        _dragged.transform.position = Mouse.current.position.ReadValue();
        _dragged.GetComponent<Image>().raycastTarget = false; // Otherwise while dragged, the hovered item won't let extra wrapper informative items to show-up
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!_productionPossible) return;
        _dragged.transform.position = Mouse.current.position.ReadValue();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!_productionPossible) return;
        if (_dragged != null)
        {
            {
                Destroy(_dragged.gameObject);
                _dragged = null;
            }
        }

        // With nothing under the pointer, the null-conditional yields null, and "== true" turns
        // that into false.
        if (eventData.pointerCurrentRaycast.gameObject?.CompareTag(PROD_QUEUE_TAG) == true)
        {
            Debug.Log("dragEndedCallback called");
            dragEndedCallback?.Invoke(this);
        }
    }

    private void OnDestroy()
    {
        if (_dragged != null)
        {
            Destroy(_dragged.gameObject);
            _dragged = null;
        }
    }

    void Start()
    {
        _canvasGroup = gameObject.GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// Rows are added on every call without clearing earlier ones. _productionPossible can only go
    /// from true to false here. Example: required level 4 with hero level 3 shows "Req Lvl: 4" and
    /// blocks dragging.
    /// </summary>
    public void loadProductionLineData(ProductionLineSO prodLine, int heroOccupationLevel)
    {
        this.prodLine = prodLine;
        producedImage.sprite = prodLine.produced.image;
        
        if (prodLine.ingredient1 != null)
        {
            var ingred1 = Instantiate(prodLineIngredientPrefab, ingredient1Wrapper);
            if (!ingred1.loadProductionLineIngedientData(prodLine.ingredient1, prodLine.ingredient1Quantity))
            {
                _productionPossible = false;
            }
        }
        if (prodLine.ingredient2 != null)
        {
            var ingred2 = Instantiate(prodLineIngredientPrefab, ingredient2Wrapper);
            if (!ingred2.loadProductionLineIngedientData(prodLine.ingredient2, prodLine.ingredient2Quantity))
            {
                _productionPossible = false;
            }
        }
        if (prodLine.ingredient3 != null)
        {
            var ingred3 = Instantiate(prodLineIngredientPrefab, ingredient3Wrapper);
            if (!ingred3.loadProductionLineIngedientData(prodLine.ingredient3, prodLine.ingredient3Quantity))
            {
                _productionPossible = false;
            }
        }
        if (prodLine.requiredOccupationLevel > heroOccupationLevel)
        {
            reqLvl.text = "Req Lvl: " + prodLine.requiredOccupationLevel;
            _productionPossible = false;
        }
        quantityText.text = prodLine.producedQuantity.ToString();
        setSlotDraggableAttribute();
    }

    /// <summary>
    /// Starts true; no code path sets it back once a check fails.
    /// </summary>
    bool _productionPossible = true;
    private void setSlotDraggableAttribute()
    {
        if (!_productionPossible)
        {
            // _canvasGroup is assigned in Start, which has not yet run when load follows right
            // after Instantiate, so the component is fetched directly.
            gameObject.GetComponent<CanvasGroup>().alpha = .5f;
        }
    }
}
