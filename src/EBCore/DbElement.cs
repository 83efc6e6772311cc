namespace EBCore
{
    /// <summary>
    /// Base of the building's elements.
    /// </summary>
    public class DbElement
    {
        public static bool IfShowConPt = false;
        public int UniqueId;
        public bool IfBeSel = false;
        public bool ifBeDel = false;
        public EB3DDB.Solid solid = null;
    }
}
