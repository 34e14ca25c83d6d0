// Stand-in for Script Hook V .NET (v2) and GTA V: the enums the mod names. Values are the stand-in's own.
namespace GTA
{
    public enum PedHash : uint
    {
        Michael = 1, Franklin, Trevor, Lester, BallaOrig01GMY, BallaEast01GMY, Swat01SMY, MerryWeatherCutscene,
        Blackops01SMY, Blackops02SMY, Hillbilly01AMM, Hillbilly02AMM, Paige,
    }

    public enum VehicleHash : uint
    {
        Baller2 = 1, Mule3, Riot, Insurgent, Mesa3, Rebel, Insurgent2, Buffalo2, Buzzard, Savage,
    }

    public enum WeaponHash : uint
    {
        Pistol = 1, APPistol, MicroSMG, AssaultRifle, CarbineRifle, SawnOffShotgun, AssaultShotgun, SniperRifle, Minigun,
    }

    /// <summary>
    /// The library's enum has more members, among them Passenger at 0; here seat 0 has no name.
    /// </summary>
    public enum VehicleSeat
    {
        Any = -2, Driver = -1, LeftRear = 1, RightRear = 2,
    }

    public enum VehicleColor
    {
        MetallicBlack, MetallicWhite, MetallicBlue, MatteBlack, MatteGreen,
    }

    public enum BlipColor
    {
        Red = 1, Green, Blue, Yellow,
    }

    public enum BlipSprite
    {
        Heist = 1,
    }

    public enum Relationship
    {
        Companion, Respect, Neutral = 3, Hate = 5,
    }

    public enum Font
    {
        ChaletLondon, HouseScript, ChaletComprimeCologne, Pricedown,
    }
}
