/// <summary>
/// Reply of POST /auth/login; the login worked when status is "success".
/// </summary>
[System.Serializable]
public class EmailLoginResponse
{
    public string status;
    public EmailLoginData data;
}

[System.Serializable]
public class EmailLoginData
{
    public string access_token;
    public string user_name;
}

/// <summary>
/// Reply of POST /auth/register and /auth/registerGuest. The same shape serves both outcomes: on
/// success data holds the token (and a guest's name); on failure a non-null name or email says
/// that field was refused.
/// </summary>
[System.Serializable]
public class EmailRegistrationResponse
{
    public bool success;
    public EmailRegistrationData data;
}

[System.Serializable]
public class EmailRegistrationData
{
    public string token;
    public string name;
    public string email;
}
