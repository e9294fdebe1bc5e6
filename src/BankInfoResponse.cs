/// <summary>
/// Reply of the /bank/* requests: gold in the hero's pocket and in the bank after the request.
/// </summary>
[System.Serializable]
public class BankInfoResponse
{
    public bool success;
    public int gold;
    public int bank;
    public string errorMessage;
}
