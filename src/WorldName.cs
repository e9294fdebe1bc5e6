/// <summary>
/// Worlds by their server id; each name is also the world's scene name. Kept for older data,
/// WorldConfigSO replaces it.
/// </summary>
public enum WorldName : ushort
{
    NaggaroesLanding = 1,
    CaveNaggaroeLevel1 = 2,
    WaterwayRoomNaggaroe = 3,
    SouthYobos = 4,
    YobosMine = 5,
    CaveYobosLevel1 = 6,
    CaveYobosLevel2 = 7,
    FairyCove = 8,
    FairyCaveLevel1 = 9,
    FairyCaveLevel2 = 10
}
