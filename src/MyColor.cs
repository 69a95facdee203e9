/*
 * Named colours for Unity code, each written as 8-bit Color32 channels and stored as a float Color
 * through the implicit conversion, so 255 becomes 1.0 and 127 becomes about 0.498. The first group
 * holds the plain primaries plus white, black, gray and transparent, the second holds tuned
 * shades, and the last pair are text colours.
 */
using UnityEngine;

public struct MyColor
{
	/// <summary>
	/// These are static fields, not readonly, so assigning one changes the colour for every caller
	/// that reads it afterwards.
	/// </summary>
	public  static Color transparent	= new Color32(0, 0, 0, 0);
	public  static Color white			= new Color32(255, 255, 255, 255);
	public  static Color black			= new Color32(0, 0, 0, 255);
	public  static Color gray			= new Color32(127, 127, 127, 255);
	public  static Color red			= new Color32(255, 0, 0, 255);
	public  static Color yellow			= new Color32(255, 255, 0, 255);
	public  static Color green			= new Color32(0, 255, 0, 255);
	public  static Color blue			= new Color32(0, 0, 255, 255);

	/// <summary>
	/// From here the names are tuned shades rather than pure channels, so cyan is 102, 202, 211 and
	/// not 0, 255, 255.
	/// </summary>
	public  static Color cyan			= new Color32(102, 202, 211, 255);
	public  static Color gold			= new Color32(234, 189, 67, 255);
	public  static Color lightgray 		= new Color32(225, 225, 225, 255);
	public  static Color darkgray  		= new Color32(70, 70, 70, 255);
	public  static Color lightYellow	= new Color32(234, 234, 198, 255);
	public  static Color orange			= new Color32(255, 128, 0, 255);
	public  static Color purple			= new Color32(200, 83, 255, 255);
	public  static Color teal			= new Color32(117, 238, 249, 255);
	public  static Color darkblue			= new Color32(12, 59, 94, 255);
	public  static Color skyblue			= new Color32(60, 163, 236, 255);
	public  static Color lightred 			= new Color32(240, 100, 100, 255);
	public  static Color pink			= new Color32(255, 170, 170, 255);
	public  static Color peach			= new Color32(252, 54, 143, 255);

	/// <summary>
	/// A near-white and a near-black text colour.
	/// </summary>
	public  static Color textColor		= new Color32(242, 242, 242, 255);
	public  static Color textColorDark		= new Color32(32, 32, 32, 255);
}
