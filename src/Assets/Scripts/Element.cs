/*
 * Fills a static table that maps each element to its display color, with white for DEFAULT.
 * Lookups before Init find an empty dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

public class Element
{
	public static Dictionary<ELEMENT, Color> colors = new Dictionary<ELEMENT,Color>();

	/// <summary>
	/// Indexer assignment overwrites existing keys, so calling Init more than once does not throw.
	/// </summary>
	public static void Init()
	{
		colors[ELEMENT.DEFAULT]	= Color.white;
		// Leading zeros such as 091 are plain decimal in C#, not octal.
		colors[ELEMENT.FIRE]    = Utils.Color32(242, 091, 000);
		colors[ELEMENT.WATER]   = Utils.Color32(149, 168, 200);
		colors[ELEMENT.ROCK]    = Utils.Color32(235, 222, 212);
		colors[ELEMENT.CLOUD]   = Utils.Color32(000, 185, 185);
		colors[ELEMENT.EARTH]   = Utils.Color32(047, 143, 001);
		colors[ELEMENT.WOOD]    = Utils.Color32(108, 052, 030);
		colors[ELEMENT.ICE]     = Utils.Color32(168, 255, 251);
		colors[ELEMENT.LAVA]    = Utils.Color32(237, 173, 032);
		colors[ELEMENT.MUD]     = Utils.Color32(160, 073, 081);
		colors[ELEMENT.ASH]     = Utils.Color32(151, 151, 151);
		colors[ELEMENT.GEM]     = Utils.Color32(213, 028, 061);
		colors[ELEMENT.METAL]   = Utils.Color32(061, 101, 171);
		colors[ELEMENT.SAND]    = Utils.Color32(217, 158, 052);
		colors[ELEMENT.SNOW]    = Utils.Color32(096, 186, 184);
		colors[ELEMENT.ELEC]    = Utils.Color32(255, 217, 065);
	}
}
