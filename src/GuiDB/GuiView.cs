namespace GuiDB
{
    /// <summary>
    /// A natural storey: a standard floor placed at a level, one storey high (-1 means unset).
    /// </summary>
    public class GuiView
    {
        public float GLevel;
        public float GHeight;
        public GuiFloor GFloor;
    }
}
