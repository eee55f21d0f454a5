/*
 * Route pre-emption request codes in groups: 1 to 10 act on a route, 16 to 18 connect or set
 * endpoints, 32 and 33 query, and 65535 disconnects.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    public enum RoutePreEmptionRequestType
    {
        Load = 1,
        Start = 2,
        Cancel = 3,
        Query = 4,
        Monitor = 5,
        Hold = 6,
        Release = 7,
        Dwell = 8,
        Free = 9,
        Unload = 10,
        Connect = 16,
        SetStart = 17,
        SetEnd = 18,
        QueryRoute = 32,
        QuerySite = 33,
        Disconnect = 65535
    }
}
