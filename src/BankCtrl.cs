/*
 * Drives a bank panel that moves gold between the hero's pocket and bank savings through a REST
 * API. loadBank shows the panel and fetches the current balances. Each of six buttons posts a
 * deposit or withdrawal of 10, 50 or 100 percent of the cached balance. Every successful response
 * goes through processAPIResponse, which replaces both cached balances, pushes the pocket gold to
 * HeroStats and relabels the buttons with the amounts they would now move. The loading overlay is
 * shown before each request and hidden on success, on a server error and on a request failure.
 */
using Newtonsoft.Json;
using Proyecto26;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BankCtrl : MonoBehaviour
{
    /// <summary>
    /// Overlay shown while a request is pending. Both wrappers are found in Awake, so loadBank and
    /// the click handlers rely on Awake having run.
    /// </summary>
    private GameObject _loadingWrapper;
    private Transform _opsWrapper;

    /// <summary>
    /// Last balances reported by the server. The button labels and the amounts sent in requests are
    /// computed from these, so they are only as fresh as the last response.
    /// </summary>
    private int _myPocketGold;
    private int _myBankSavings;

    private void Awake()
    {
        _loadingWrapper = transform.Find("LoadingWrapper").gameObject;
        _opsWrapper = transform.Find("OpsWrapper");
    }

    void Start()
    {
        Button closeButton = transform
            .Find("Top Bar/CloseButton")
            .gameObject
            .GetComponent<Button>();
        closeButton.onClick.AddListener(HideBankPanel);

        bindButtonsOnClickEvents();

        // The panel starts hidden once its listeners are wired, and loadBank reactivates it.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Each lambda captures a fixed percentage, not an amount, so the gold actually moved is worked
    /// out from the cached balance at click time.
    /// </summary>
    private void bindButtonsOnClickEvents()
    {
        Button depositTenButton = _opsWrapper
           .Find("Deposit10 Button")
           .GetComponent<Button>();
        depositTenButton.onClick.AddListener(() => depositMoney(10));

        Button depositFiftyButton = _opsWrapper
           .Find("Deposit50 Button")
           .GetComponent<Button>();
        depositFiftyButton.onClick.AddListener(() => depositMoney(50));

        Button depositAllButton = _opsWrapper
           .Find("Deposit100 Button")
           .GetComponent<Button>();
        depositAllButton.onClick.AddListener(() => depositMoney(100));



        Button withdrawTenButton = _opsWrapper
           .Find("Withdraw10 Button")
           .GetComponent<Button>();
        withdrawTenButton.onClick.AddListener(() => withdrawMoney(10));

        Button withdrawFiftyButton = _opsWrapper
           .Find("Withdraw50 Button")
           .GetComponent<Button>();
        withdrawFiftyButton.onClick.AddListener(() => withdrawMoney(50));

        Button withdrawAllButton = _opsWrapper
           .Find("Withdraw100 Button")
           .GetComponent<Button>();
        withdrawAllButton.onClick.AddListener(() => withdrawMoney(100));
    }

    private void HideBankPanel()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The title comes from the location's ScriptableObject name. Balances are fetched fresh every
    /// time the panel opens rather than reused from the last visit.
    /// </summary>
    public void loadBank(Bank foundLocation)
    {
        gameObject.SetActive(true);
        _loadingWrapper.SetActive(true);

        transform
           .Find("Top Bar/Title")
           .gameObject
           .GetComponent<TextMeshProUGUI>().text = foundLocation.locationSO.name;

        RestClient.Get(Globals.apiBasePath + "/bank/info").Then(res =>
        {
            Debug.Log("there");
            Debug.Log(res.Text);
            processAPIResponse(res.Text);
        }).Catch(requestFailed);
    }

    /// <summary>
    /// Only the pocket gold is pushed to HeroStats, and the bank savings stay local to this panel.
    /// The overlay is hidden at the end whether the server reports success or an error.
    /// </summary>
    private void processAPIResponse(string response)
    {
        BankInfoResponse bankInfoResponse = JsonConvert.DeserializeObject<BankInfoResponse>(response);
        if (bankInfoResponse.success)
        {
            _myPocketGold = bankInfoResponse.gold;
            _myBankSavings = bankInfoResponse.bank;
            HeroStats.Instance.updateNumericStat("gold", bankInfoResponse.gold);

            setAmountsInUI();
        } else
        {
            Debug.Log("This didn't work. Error: " + bankInfoResponse.errorMessage);
            UIManager.Instance.ShowWarningBubble("This didn't work.\nError: " + bankInfoResponse.errorMessage);
        }

        _loadingWrapper.SetActive(false);
    }

    /// <summary>
    /// A request that fails at network or HTTP level ends like a server-side error.
    /// </summary>
    private void requestFailed(Exception err)
    {
        Debug.Log("This didn't work. Error: " + err.Message);
        UIManager.Instance.ShowWarningBubble("This didn't work.\nError: " + err.Message);
        _loadingWrapper.SetActive(false);
    }

    private void setAmountsInUI()
    {
        _opsWrapper
           .Find("Pocket Amount")
           .gameObject
           .GetComponent<TextMeshProUGUI>().text = _myPocketGold.ToString();

        _opsWrapper
           .Find("Bank Amount")
           .gameObject
           .GetComponent<TextMeshProUGUI>().text = _myBankSavings.ToString();

        // Labels use Math.Round with its default to-even midpoint rule, which matches the rounding
        // in depositMoney and withdrawMoney. With 37 gold the 10% label shows 4 (from 3.7), and
        // the 50% label shows 18 because 18.5 rounds to even.
        _opsWrapper
           .Find("Deposit10 Button")
           .Find("Text")
           .gameObject
           .GetComponent<TextMeshProUGUI>().text = Math.Round(_myPocketGold * 0.1).ToString();

        _opsWrapper
           .Find("Deposit50 Button")
           .Find("Text")
           .gameObject
           .GetComponent<TextMeshProUGUI>().text = Math.Round(_myPocketGold * 0.5).ToString();

        _opsWrapper
           .Find("Deposit100 Button")
           .Find("Text")
           .gameObject
           .GetComponent<TextMeshProUGUI>().text = _myPocketGold.ToString();



        _opsWrapper
           .Find("Withdraw10 Button")
           .Find("Text")
           .gameObject
           .GetComponent<TextMeshProUGUI>().text = Math.Round(_myBankSavings * 0.1).ToString();

        _opsWrapper
           .Find("Withdraw50 Button")
           .Find("Text")
           .gameObject
           .GetComponent<TextMeshProUGUI>().text = Math.Round(_myBankSavings * 0.5).ToString();

        _opsWrapper
           .Find("Withdraw100 Button")
           .Find("Text")
           .gameObject
           .GetComponent<TextMeshProUGUI>().text = _myBankSavings.ToString();
    }

    /// <summary>
    /// The amount is percent of the cached pocket gold divided by 100.0, which forces
    /// floating-point math before rounding. For example, 37 gold at 50 gives 18.5, which is sent as
    /// 18. The reply carries the new balances, and processAPIResponse applies them.
    /// </summary>
    private void depositMoney(int percent)
    {
        _loadingWrapper.SetActive(true);

        RequestHelper options = new RequestHelper
        {
            Uri = Globals.apiBasePath + "/bank/insert",
            Params = new Dictionary<string, string>
            {
                { "amount", Math.Round((_myPocketGold * percent) / 100.0, 0).ToString() }
            },
            EnableDebug = true
        };

        RestClient.Post(options).Then(res =>
        {
            Debug.Log("now here");
            processAPIResponse(res.Text);
            _loadingWrapper.SetActive(false);
        }).Catch(requestFailed);
    }

    /// <summary>
    /// Mirrors depositMoney, but takes the percentage of the cached bank savings and posts to the
    /// remove endpoint. At 100 percent it sends the whole cached balance.
    /// </summary>
    private void withdrawMoney(int percent)
    {
        _loadingWrapper.SetActive(true);

        RequestHelper options = new RequestHelper
        {
            Uri = Globals.apiBasePath + "/bank/remove",
            Params = new Dictionary<string, string>
            {
                { "amount", Math.Round((_myBankSavings * percent) / 100.0, 0).ToString() }
            },
            EnableDebug = true
        };

        RestClient.Post(options).Then(res =>
        {
            Debug.Log("now there");
            processAPIResponse(res.Text);
            _loadingWrapper.SetActive(false);
        }).Catch(requestFailed);
    }
}
