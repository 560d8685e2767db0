namespace HexGame
{
    /// <summary>
    /// The antenna colours a player can place; None is an empty corner.
    /// </summary>
    public enum AntennaTypes
    {
        None,
        Yellow,
        Red,
        Blue
    }

    public static class AntennaTypesHelper
    {
        /// <summary>
        /// Reads the colour from an antenna tile's name, "AntennaYellow" gives Yellow; any other name,
        /// such as the background tile's, gives None.
        /// </summary>
        public static AntennaTypes GetAntennaTypeFromTileName(string tileName)
        {
            return tileName switch
            {
                "AntennaYellow" => AntennaTypes.Yellow,
                "AntennaRed" => AntennaTypes.Red,
                "AntennaBlue" => AntennaTypes.Blue,
                _ => AntennaTypes.None
            };
        }
    }
}
