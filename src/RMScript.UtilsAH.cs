public partial class RMScript : RandomMap
{
    /// <summary>
    /// The trigger location string of the named area's centre.
    /// </summary>
    private string UtilsAH_ConvertAreaToTriggerString(string areaName)
    {
        Area area = FindArea(areaName);
        return GetTriggerLocationString(area.X, area.Z);
    }

    /// <summary>
    /// Places the grouping for the player at x, z in meters.
    /// </summary>
    private void UtilsAH_AddGrouping(int playerID, string strGrouping, float x, float z, string name, int index, bool bRotate)
    {
        ObjectDef groupingDef = new ObjectDef(name + index + "_GROUPING");
        groupingDef.AddItem(strGrouping, 1, 0f);
        groupingDef.SetRandomRotation(bRotate);
        groupingDef.PlaceAtLoc(playerID, x / XFractionToMeters(1f), z / ZFractionToMeters(1f), 1);
    }
}
