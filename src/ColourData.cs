/*
 * Serializable foreground and background colour pairs, grouped as a header plus two row entries.
 */
using UnityEngine;

#region ColourData
[System.Serializable]
public class ColourData
{
	public Color FgColor;
	public Color BgColor;
}
#endregion

#region ColourDataRank
[System.Serializable]
public class ColourDataRank
{
	public ColourData Header;
	public ColourData RowColour1;
	public ColourData RowColour2;
}
#endregion
