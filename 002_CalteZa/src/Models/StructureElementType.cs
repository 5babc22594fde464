namespace CalteZa.Models
{
    /// <summary>
    /// The names match CaltezaType members but the values differ: BUILDING is 0 here and 2 there.
    /// </summary>
    public enum StructureElementType
    {
        BUILDING,
        FLOOR,
        ROOM,
        SHOWCASE
    }
}
