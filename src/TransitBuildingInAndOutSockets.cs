/// <summary>
/// Arrival sockets for CallArrivalEvent; lunch groups and cafe-goers use socket 0.
/// </summary>
public enum TransitBuildingInAndOutSockets
{
  ENTERING_BUILDING_ONE = 0
}
