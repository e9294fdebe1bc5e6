using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Proyecto26;

/// <summary>
/// Asks the server to start a fight with another hero. The reply only says whether the fight was
/// accepted; the result itself comes later over WebSockets (OnPVPFightMessageReceived).
/// </summary>
public static class FightService
{
    /// <summary>
    /// onError gets request errors and exceptions thrown while handling the reply.
    /// </summary>
    public static void StartPvpFight(int targetHeroId, Action<FightInitResponse> onSuccess, Action<Exception> onError)
    {
        RestClient.Post(new RequestHelper
        {
            Uri = Globals.apiBasePath + "/hero-actions/start-fight-with-hero",
            Params = new Dictionary<string, string> {
                {"hero_id", targetHeroId.ToString()}
            }
        })
        .Then(res =>
        {
            onSuccess(JsonConvert.DeserializeObject<FightInitResponse>(res.Text));
        })
        .Catch(err =>
        {
            onError(err);
        });
    }
}
