/*
 * Kinds of content; VisitDataTemplate passes POI when it opens a place's page.
 */
namespace CalteZa.Models
{
    public enum CaltezaType
    {
        POI,
        EVENT,
        BUILDING,
        FLOOR,
        ROOM,
        SHOWCASE,
        ARTEFACT,
        ITINERARY,
        GENERIC
    }
}
