/// <summary>Where an insect lives on the map: InsectCountGame's spawn place 0 or 1.</summary>
public enum InsectMapType
{
    Air = 0,
    Ground = 1
}
